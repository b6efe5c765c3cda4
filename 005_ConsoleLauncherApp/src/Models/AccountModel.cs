/*
 * Holds the active account name, its roles and whether it may edit position settings; the last is
 * internal.
 */
using System.Collections.Generic;

namespace Console_Launcher_App.Models
{
    public class AccountModel
    {
        public string ActiveAccount { get; set; }

        internal bool CanEditPositionSettings { get; set; }

        public List<string> Roles
        {
            get;
            set;
        }
    }
}
