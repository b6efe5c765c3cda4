/*
 * Reply message that carries role names as a string list.
 */
using System.Collections.Generic;

namespace Cyvavex.CAS.Common.Messages.Common
{
    public class RoleListResponse : MessageBase
    {
        public List<string> Roles { get; set; }

        public RoleListResponse()
        {
        }
    }
}
