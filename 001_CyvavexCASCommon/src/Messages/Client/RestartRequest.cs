/*
 * Asks for a restart with a restart behaviour and optionally a design file, both written as XML
 * attributes. The constructors set either the behaviour alone or both values.
 */
using Cyvavex.CAS.Common.Messages.Common;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Client
{
    using System.Xml.Serialization;

    public class RestartRequest : MessageBase
    {
        [XmlAttribute(AttributeName = "RestartBehavior")]
        public CsoftRestartBehavior Behavior { get; set; }

        /// <summary>
        /// Left null by the one-argument constructor, in which case XmlSerializer writes no
        /// DesignFile attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "DesignFile")]
        public string DesignFile { get; set; }
		
        public RestartRequest()
        {}

        public RestartRequest(CsoftRestartBehavior restartBehavior)
        {
			Behavior = restartBehavior;
        }

        public RestartRequest(CsoftRestartBehavior restartBehavior, string design)
        {
            Behavior = restartBehavior;
            DesignFile = design;
        }

    }
}
