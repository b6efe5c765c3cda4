/*
 * Empty message; its element name alone requests the credential reset.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
    public class ResetUsernamePassword : MessageBase
    {
    }
}
