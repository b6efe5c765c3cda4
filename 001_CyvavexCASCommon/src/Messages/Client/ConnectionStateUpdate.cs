/*
 * Reports the connection state of a subscribed target, with the target and state both written as
 * XML attributes.
 */
namespace Cyvavex.CAS.Common.Messages.Client
{
    using System.Text;
    using System.Xml.Serialization;

    using Cyvavex.CAS.Common.Messages.Common;
    using Cyvavex.CAS.Common.Utilities.Definitions;

    public class ConnectionStateUpdate : MessageBase
    {
        [XmlAttribute(AttributeName = "Target")]
        public ConnectionStateSubscriptionTarget Target { get; set; }

        [XmlAttribute(AttributeName = "State")]
        public ConnectionState State { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("ConnectionStateUpdate {");

            // With Target None the State is left out as well, giving ConnectionStateUpdate {};
            // otherwise both values appear inside the braces.
            if (Target != ConnectionStateSubscriptionTarget.None)
            {
                stringBuilder.AppendFormat($"Target={this.Target}, State={this.State}");
            }

            stringBuilder.Append("}");

            return stringBuilder.ToString();
        }
    }
}
