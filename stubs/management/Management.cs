/*
 * Stand-in for Windows Management Instrumentation (System.Management), which exists on Windows
 * only. Built into the shared part 001 in place of the package on other systems. There is no WMI
 * repository here: a query finds no objects and an event watcher cannot start, which the callers
 * meet as a machine without physical adapters (so no licence host ID) and as a failed process
 * watch that they log.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string className, string condition, string[] selectedProperties)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string queryText)
        {
            QueryString = queryText;
        }

        public string QueryString { get; }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class PropertyDataCollection
    {
        /// <summary>No provider fills properties here, so each one reads as unset.</summary>
        public PropertyData this[string propertyName] => new PropertyData();
    }

    public class ManagementBaseObject : ComponentModel.Component
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
    }

    public class ManagementObject : ManagementBaseObject
    {
        public object InvokeMethod(string methodName, object[] args)
        {
            throw new InvalidOperationException("No WMI provider for " + methodName);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects = new List<ManagementObject>();

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : ComponentModel.Component
    {
        public ManagementObjectSearcher(SelectQuery query)
        {
        }

        /// <summary>No WMI classes exist here, so every query returns an empty collection.</summary>
        public ManagementObjectCollection Get() => new ManagementObjectCollection();
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; } = new ManagementBaseObject();
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        public ManagementEventWatcher(WqlEventQuery query)
        {
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            throw new PlatformNotSupportedException("WMI event tracing is not available on this system.");
        }
    }
}
