/*
 * Asks for one design by file name, with an optional hash. ToString gives a short log summary.
 */
using System.Text;
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Common
{
    public class DesignRequestMessage : MessageBase
    {
        [XmlAttribute(AttributeName = "FileName")]
        public string FileName { get; set; }

        [XmlAttribute(AttributeName = "FileHash")]
        public string FileHash { get; set; }

        /// <summary>
        /// The hash is shown only when a file name exists. For "a.tda" with hash "h1" the output is
        /// "DesignRequestMessage {Design=a.tda, FileHash=h1}", and with no name it is
        /// "DesignRequestMessage {}".
        /// </summary>
        public override string ToString()
        {
            var output = new StringBuilder("DesignRequestMessage {");

            if (!string.IsNullOrEmpty(FileName))
            {
                output.AppendFormat("Design={0}", FileName);

                if (!string.IsNullOrEmpty(FileHash))
                {
                    output.AppendFormat(", FileHash={0}", FileHash);
                }
            }

            output.Append("}");

            return output.ToString();
        }
    }
}
