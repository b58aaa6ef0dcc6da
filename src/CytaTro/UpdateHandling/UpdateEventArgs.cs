/*
 * Event data for an update check, holding whether the check was manual and its VelneVia version
 * information.
 */
using System;

namespace CytaTro.UpdateHandling
{
    public class UpdateEventArgs : EventArgs
    {
        public bool IsManualCheck
        {
            get;
            set;
        }

        public VelneVia VersionInfo
        {
            get;
            set;
        }

        public UpdateEventArgs()
        {
        }

        /// <summary>
        /// Sets only VersionInfo; IsManualCheck stays false until assigned.
        /// </summary>
        public UpdateEventArgs(VelneVia versionInfo)
        {
            VersionInfo = versionInfo;
        }
    }
}
