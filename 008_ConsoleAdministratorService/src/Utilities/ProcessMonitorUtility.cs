/*
 * Watches WMI process start and stop trace events. When an event's process name contains the given
 * name, it raises ProcessStateChanged with true for a start and false for a stop. Nothing is
 * watched until MonitorProcess is called. An exception while creating or starting a watcher is
 * only logged. If the start watcher fails, the stop watcher is never created.
 */
using System;
using System.Management;
using NLog;

namespace ConsoleAdministratorService.Utilities
{
    internal class ProcessMonitorUtility
    {
        private readonly string _processName;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private ManagementEventWatcher processStartedWatch;
        private ManagementEventWatcher processStoppedWatch;
        public event EventHandler<bool> ProcessStateChanged;

        public ProcessMonitorUtility(string processName)
        {
            _processName = processName;
        }

        public void MonitorProcess()
        {
            try
            {
                processStartedWatch = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace"));
                processStartedWatch.EventArrived += ProcessStartedWatch_EventArrived;
                processStartedWatch.Start();

                processStoppedWatch = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace"));
                processStoppedWatch.EventArrived += ProcessStoppedWatch_EventArrived;
                processStoppedWatch.Start();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        void ProcessStartedWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Contains is an ordinal, case-sensitive substring test, so "app" matches "myapp.exe"
            // but not "App.exe". The watcher is passed on as the sender.
            if (e.NewEvent.Properties["ProcessName"].Value.ToString().Contains(_processName))
            {
                ProcessStateChanged?.Invoke(sender, true);
            }
        }

        void ProcessStoppedWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Same match rule as the start handler; a match reports false, meaning the process
            // stopped.
            if (e.NewEvent.Properties["ProcessName"].Value.ToString().Contains(_processName))
            {
                ProcessStateChanged?.Invoke(sender, false);
            }
        }
    }
}
