/*
 * Maintains LaunchSettings.LocalDesigns as a list of design file paths that still exist, ordered
 * newest-written first and capped at MAX_DESIGNS.
 */
using ConsoleAdministratorService.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvavex.CAS.Common.Messages.Common;

namespace ConsoleAdministratorService.Utilities
{
    internal class RecentDesignsManager
    {
        private LaunchSettings _launchSettings;
        private const int MAX_DESIGNS = 5;
        internal RecentDesignsManager(LaunchSettings launchSettings)
        {
            _launchSettings = launchSettings;
       }

        /// <summary>
        /// Drops paths whose files are gone, orders the rest by last write time, and puts a new
        /// path at the front even if its file does not exist yet. Returns true, and stores the
        /// list, only when an entry was dropped or added. A reorder alone leaves the stored order
        /// unchanged. For example, with five existing designs, adding a sixth inserts it first and
        /// Take(5) drops the oldest.
        /// </summary>
        internal bool Add(string launchedDesign)
        {
            bool updated = false;

            List<string> cleansedSet = _launchSettings.LocalDesigns.Where(s => File.Exists(s)).OrderByDescending(s => File.GetLastWriteTime(s)).ToList();
            
            if(_launchSettings.LocalDesigns.Count != cleansedSet.Count)
            {
                updated = true;
            }

            if (!cleansedSet.Contains(launchedDesign))
            {
                cleansedSet.Insert(0, launchedDesign);
                updated = true;
            }

            //keep the MAX_DESIGNS most recently updated files and get rid of the rest
            if (updated)
            {
                _launchSettings.LocalDesigns = cleansedSet.Take(MAX_DESIGNS).ToList();
            }

            return updated;
        }

        internal List<DesignResponseEntry> GetList()
        {
            // Recomputes the filtering and ordering on every call without storing it; Timestamp
            // uses the current culture's date format.
            return _launchSettings.LocalDesigns.Where(s => File.Exists(s)).OrderByDescending(s => File.GetLastWriteTime(s)).Select(s => new DesignResponseEntry() { DesignName = Path.GetFileNameWithoutExtension(s), FileName = s, Timestamp = File.GetLastWriteTime(s).ToString() }).ToList();
        }
    }
}
