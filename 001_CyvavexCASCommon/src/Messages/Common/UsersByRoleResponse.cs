/*
 * Reply message carrying user names as a string list; Users stays null unless set.
 */
using System.Collections.Generic;

namespace Cyvavex.CAS.Common.Messages.Common
{
    public class UsersByRoleResponse : MessageBase
    {
        public List<string> Users { get; set; }

        public UsersByRoleResponse()
        {
        }
    }
}
