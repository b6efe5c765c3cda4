/*
 * Empty message; its element name alone requests a disk cleanup.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
    public class DiskCleanupRequest : MessageBase
    {
    }
}
