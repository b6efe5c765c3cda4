/*
 * Carries the design entries received from the service to DesignListReceived subscribers.
 */
using System;
using System.Collections.Generic;
using Cyvavex.CAS.Common.Messages.Common;

namespace Console_Launcher_App.Services
{
    public class DesignListEventArgs : EventArgs
    {
        public List<DesignResponseEntry> DesignList { get; set; }
    }
}
