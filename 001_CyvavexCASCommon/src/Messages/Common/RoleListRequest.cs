/*
 * Empty message asking for the list of role names.
 */
namespace Cyvavex.CAS.Common.Messages.Common
{
    public class RoleListRequest : MessageBase
    {
        public RoleListRequest()
        {
        }
    }
}
