/*
 * Event arguments describing a restart: the restart behaviour and the design file path that goes
 * with it.
 */
using System;

namespace Cyvavex.CAS.Common.Messages.Common
{
    using Cyvavex.CAS.Common.Utilities.Definitions;

    public class RestartMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to ForceRestart when the parameterless constructor is used.
        /// </summary>
        public CsoftRestartBehavior RestartBehavior { get; set; } = CsoftRestartBehavior.ForceRestart;

        public string DesignPath { get; set; }

        public RestartMessageEventArgs()
        {
        }

        public RestartMessageEventArgs(CsoftRestartBehavior restartBehavior, string designPath)
        {
            RestartBehavior = restartBehavior;
            DesignPath = designPath;
        }
    }
}
