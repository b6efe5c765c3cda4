/*
 * Abstract message base carrying the shared XML root settings.
 */
using System.Xml.Serialization;

namespace Cyvavex.Common.Messages
{
  [XmlRoot(nameof(MessageBase), Namespace = "Cyvavex.Common")]
  public abstract class MessageBase
  {
    /// <summary>
    /// Only derived classes can call this, since the class is abstract.
    /// </summary>
    public MessageBase()
    {
    }
  }
}
