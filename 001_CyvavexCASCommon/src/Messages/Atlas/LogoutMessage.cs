/*
 * Tells the Atlas server that the position's user has logged out.
 */
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    public class LogoutMessage : MessageBase
    {
    }
}
