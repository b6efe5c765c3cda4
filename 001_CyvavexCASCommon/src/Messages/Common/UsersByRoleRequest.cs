/*
 * Message asking for the users that hold the role named in Role.
 */
namespace Cyvavex.CAS.Common.Messages.Common
{
    public class UsersByRoleRequest : MessageBase
    {
        public UsersByRoleRequest()
        {}

        public UsersByRoleRequest(string role)
        {
            Role = role;
        }

        public string Role { get; set; }
    }
}
