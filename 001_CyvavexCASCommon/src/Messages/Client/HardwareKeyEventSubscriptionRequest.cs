/*
 * Turns hardware key event delivery on or off through Active; its text form shows only that flag.
 */
namespace Cyvavex.CAS.Common.Messages.Client
{
    using System.Text;

    using Cyvavex.CAS.Common.Messages.Common;

    public class HardwareKeyEventSubscriptionRequest : MessageBase
    {
        public bool Active { get; set; }

        public override string ToString()
        {
            return new StringBuilder($"HardwareKeyEventSubscriptionRequest (Active={this.Active})").ToString();
        }
    }
}
