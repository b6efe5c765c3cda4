/*
 * The Atlas server's answer to a design request. On success the design's Length bytes follow the
 * message on the same stream.
 */
using System.Xml.Serialization;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    // Its own XML type name keeps it apart from the client DesignResponse it extends.
    [XmlType(TypeName = "AtlasDesignResponse")]
    public class DesignResponse : Cyvavex.CAS.Common.Messages.Client.DesignResponse
    {
        [XmlAttribute(AttributeName = "Length")]
        public long Length { get; set; }

        public override string ToString()
        {
            return "DesignResponse { FileName=" + FileName + ", Result=" + Result + ", Length=" + Length + "}";
        }
    }
}
