/*
 * Subscribes to connection state updates for one target, sent as the Target XML attribute, and
 * gives a short text form of itself.
 */
namespace Cyvavex.CAS.Common.Messages.Client
{
    using System.Text;
    using System.Xml.Serialization;

    using Cyvavex.CAS.Common.Messages.Common;
    using Cyvavex.CAS.Common.Utilities.Definitions;

    public class ConnectionStateSubscriptionRequest : MessageBase
    {
        [XmlAttribute(AttributeName = "Target")]
        public ConnectionStateSubscriptionTarget Target { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("ConnectionStateSubscriptionRequest {");

            // With Target None the braces stay empty, giving ConnectionStateSubscriptionRequest
            // {}.
            if (Target != ConnectionStateSubscriptionTarget.None)
            {
                stringBuilder.AppendFormat($"Target={this.Target}");
            }

            stringBuilder.Append("}");

            return stringBuilder.ToString();
        }
    }
}
