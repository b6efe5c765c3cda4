/*
 * Holds a raw binary message in a byte array, five bytes by default, which derived types fill by
 * index.
 */
using System;
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Tsm
{
    public class TsmDeviceMessage
    {
        protected const int _errorCodeIndex = 0;

        protected Byte[] _data = new Byte[5];

        /// <summary>
        /// Keeps the caller's array itself, so later changes to it show through Data.
        /// </summary>
        public TsmDeviceMessage(Byte[] messageData) { _data = messageData; }

        /// <summary>
        /// <para>Required for serialization/deserialization</para>
        /// </summary>
        public TsmDeviceMessage()
        {
            // no-op
        }

        /// <summary>
        /// Returns the internal array, and writes through it change the message.
        /// </summary>
        public Byte[] Data { get { return _data; } }


    }
}
