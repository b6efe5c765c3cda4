/*
 * Holds the details of one uploaded file: its name, design name, hash, uploader id, upload time, a
 * start and end time, and one flag per weekday. The parameterless constructor builds a blank
 * record. The second constructor sets every property except Id, DesignName and FileHash, which
 * stay null until assigned.
 */
using System;

namespace Cyvavex.CAS.Common.Messages.Atlas
{
    public class AtlasFileInfo
    {
        /// <summary>
        /// Blank record: empty name, user 0, all three times at DateTimeOffset.MinValue and no
        /// weekday selected. Id, DesignName and FileHash are left null.
        /// </summary>
        public AtlasFileInfo()
        {
            this.FileName = "";
            this.UploadedUserId = 0;
            this.DateUploaded = DateTimeOffset.MinValue;
            this.StartTime = DateTimeOffset.MinValue;
            this.EndTime = DateTimeOffset.MinValue;
            this.Sunday = false;
            this.Monday = false;
            this.Tuesday = false;
            this.Wednesday = false;
            this.Thursday = false;
            this.Friday = false;
            this.Saturday = false;
        }

        public AtlasFileInfo(string fileName, int uploadedUserId, DateTimeOffset dateUploaded, DateTimeOffset startTime, DateTimeOffset endTime, bool sunday, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday)
        {
            this.FileName = fileName;
            this.UploadedUserId = uploadedUserId;
            this.DateUploaded = dateUploaded;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Sunday = sunday;
            this.Monday = monday;
            this.Tuesday = tuesday;
            this.Wednesday = wednesday;
            this.Thursday = thursday;
            this.Friday = friday;
            this.Saturday = saturday;
        }

        /// <summary>
        /// Nullable, so a record without an Id can be told apart from one whose Id is 0.
        /// </summary>
        public int? Id { get; set; }
        public string FileName { get; set; }
        public string DesignName { get; set; }
        public string FileHash { get; set; }
        public int UploadedUserId { get; set; }

        public DateTimeOffset DateUploaded { get; set; }

        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }

        /// <summary>
        /// The seven weekday flags are independent of each other, and both constructors set all of
        /// them.
        /// </summary>
        public bool Sunday { get; set; }

        public bool Monday { get; set; }

        public bool Tuesday { get; set; }

        public bool Wednesday { get; set; }

        public bool Thursday { get; set; }

        public bool Friday { get; set; }
        
        public bool Saturday { get; set; }
    }
}
