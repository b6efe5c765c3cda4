/*
 * Reports one hardware key changing to Down or Up, with the key identified as a string. Key and
 * State are written as child elements.
 */
namespace Cyvavex.CAS.Common.Messages.Client
{
    using System.Text;
    using System.Xml.Serialization;

    using Cyvavex.CAS.Common.Messages.Common;
    using Cyvavex.CAS.Common.Utilities.Definitions;

    public class HardwareKeyPressedEvent : MessageBase
    {
        public enum KeyState
        {
            Down,

            Up
        }

        public string Key { get; set; }

        public KeyState State { get; set; }

        /// <summary>
        /// The text form shows only State; Key is not included.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder($"HardwareKeyPressedEvent (State={this.State})").ToString();
        }
    }
}
