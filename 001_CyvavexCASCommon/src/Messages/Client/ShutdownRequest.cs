/*
 * Asks for a shutdown, with a restart behaviour sent as the RestartBehavior attribute.
 */
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;
namespace Cyvavex.CAS.Common.Messages.Client
{
    using System.Xml.Serialization;

    public class ShutdownRequest : MessageBase
	{
		/// <summary>
		/// Defaults to ForceRestart when the parameterless constructor is used, including when
		/// XmlSerializer reads a message without this attribute.
		/// </summary>
		[XmlAttribute(AttributeName = "RestartBehavior")]
	    public CsoftRestartBehavior RestartBehavior { get; set; } = CsoftRestartBehavior.ForceRestart;

	    public ShutdownRequest()
		{
		}

        public ShutdownRequest(CsoftRestartBehavior restartBehavior)
        {
            RestartBehavior = restartBehavior;
        }

    }
}
