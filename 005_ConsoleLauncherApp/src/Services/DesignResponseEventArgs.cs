/*
 * Carries the result of a design request and the file name it concerns to subscribers.
 */
using System;
using Cyvavex.CAS.Common.Messages.Common;
using static Cyvavex.CAS.Common.Messages.Client.DesignResponse;

namespace Console_Launcher_App.Services
{
    public class DesignResponseEventArgs : EventArgs
    {
        public DesignResult Result { get; set; }
        public string DesignFileName { get; set; }
    }
}
