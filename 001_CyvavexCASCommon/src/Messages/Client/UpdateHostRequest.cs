/*
 * Carries host entries as strings; the constructor starts with an empty list so callers can add
 * entries right away.
 */
using System.Collections.Generic;
using Cyvavex.CAS.Common.Messages.Common;

namespace Cyvavex.CAS.Common.Messages.Client
{
    public class UpdateHostRequest : MessageBase
    {
        public List<string> HostEntries { get; set; }

        public UpdateHostRequest()
        {
            HostEntries = new List<string>();
        }
    }
}
