/*
 * Holds the adapter list of one position plus the position name and the primary adapter name, and
 * merges a newer settings object into itself. When the adapter counts differ, CopyValidParameters
 * replaces the whole list. Otherwise it matches adapters by MAC address and merges each pair. It
 * then takes each name when the new one is non-empty and different, and returns true if anything
 * changed.
 */
using System.Collections.Generic;

namespace Cyvavex.CAS.Common.Network
{
    public class NetworkSettings
    {
        public List<AdapterInterface> AdapterInterfaces { get; set; }
        public string PrimaryAdapterName { get; set; }
        public string PositionName { get; set; }

        public NetworkSettings()
        {
            AdapterInterfaces = new List<AdapterInterface>();
        }

        public NetworkSettings(NetworkSettings ns)
        {
            // A list of copied adapters, so a merge into one object leaves the other as it was.
            AdapterInterfaces = ns.AdapterInterfaces.ConvertAll(a => new AdapterInterface(a));
            PositionName = ns.PositionName;
            PrimaryAdapterName = ns.PrimaryAdapterName;
        }

        public NetworkSettings(string positionName)
        {
            AdapterInterfaces = new List<AdapterInterface>();
            PositionName = positionName;
        }

        public bool CopyValidParameters(NetworkSettings settings)
        {
            var retVal = false;

            // A null or empty incoming list leaves the current list untouched.
            if((settings.AdapterInterfaces != null) && (settings.AdapterInterfaces.Count > 0))
            {
                // With differing counts the incoming list object itself is adopted, so both
                // settings objects share it afterwards.
                if(settings.AdapterInterfaces.Count != AdapterInterfaces.Count)
                {
                    AdapterInterfaces = settings.AdapterInterfaces;
                    retVal = true;
                }
                else
                {
                    // Adapters are matched by MAC string equality, and Find returns the first
                    // match when MACs repeat. An unmatched adapter is appended, so the list can
                    // grow even when the counts were equal. Example: current [A, B] and new [A, C]
                    // merge A and append C, giving [A, B, C].
                    foreach(var newAdapter in settings.AdapterInterfaces)
                    {
                        // Find a matching adapter in the existing adapter list
                        var existingAdapter = AdapterInterfaces.Find(a => a.MACAddress == newAdapter.MACAddress);

                        if(existingAdapter != null)
                        {
                            retVal |= existingAdapter.CopyValidParameters(newAdapter);
                        }
                        else
                        {
                            AdapterInterfaces.Add(newAdapter);
                            retVal = true;
                        }
                    }
                }
            }

            // A null or empty name never clears the existing one.
            if(!string.IsNullOrEmpty(settings.PositionName) && (settings.PositionName != PositionName))
            {
                PositionName = settings.PositionName;
                retVal = true;
            }

            if(!string.IsNullOrEmpty(settings.PrimaryAdapterName) && (settings.PrimaryAdapterName != PrimaryAdapterName))
            {
                PrimaryAdapterName = settings.PrimaryAdapterName;
                retVal = true;
            }

            return retVal;
        }
    }
}
