/*
 * Pairs a console-connected flag with a ClientApplication value. Both are public fields, which
 * XmlSerializer reads and writes the same way as properties.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class ConsoleConnectionState : MessageBase
    {
	    [XmlAttribute(AttributeName = "Console Connected")]
		public bool ConsoleConnected;

	    /// <summary>
	    /// With no XML attribute setting, Application is written as a child element.
	    /// </summary>
	    public ClientApplication Application;

	    public ConsoleConnectionState()
	    {}

	    public ConsoleConnectionState(bool consoleConnected, ClientApplication csoftClientApplicationType)
	    {
	        this.ConsoleConnected = consoleConnected;
	        this.Application = csoftClientApplicationType;
	    }
	}
}
