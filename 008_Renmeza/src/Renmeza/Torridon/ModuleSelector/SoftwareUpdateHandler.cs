/*
 * Holds the running version and the latest parsed version result, and compares the two.
 * CreateUpdate parses text with Version; on failure BuildVersion stays null, which IsValidUpdate
 * treats as invalid and IsUpdate as not newer. The found flag is volatile because the worker
 * thread writes it while the UI timer reads it.
 */
using System;

namespace Renmeza.Torridon.ModuleSelector
{
    public class SoftwareUpdateHandler
    {
        private SoftwareUpdateInfo mLatestUpdate;
        private volatile bool mUpdateHasBeenFound;
        private Version mCurrentVersion;

        internal SoftwareUpdateHandler(string CurrentVersion)
        {
            // The Version constructor throws on a string it cannot parse, so the product version
            // must be in dotted numeric form.
            mCurrentVersion = new Version(CurrentVersion);
            mLatestUpdate = new SoftwareUpdateInfo();
            mUpdateHasBeenFound = false;
        }

        internal SoftwareUpdateInfo CreateUpdate(string UpdateSetup)
        {
            SoftwareUpdateInfo setup = new SoftwareUpdateInfo();
            setup.BuildVersion = null;

            try
            {
                setup.BuildVersion = new Version(UpdateSetup);
                // Only a successful parse replaces the stored update here. A failed parse returns
                // a result with a null BuildVersion.
                mLatestUpdate = setup;
            }
            catch
            {
            }

            return setup;
        }

        internal bool IsValidUpdate(SoftwareUpdateInfo Update)
        {
            //The update is valid if its version could be parsed
            if (Update.BuildVersion != null)
                return true;

            return false;
        }

        internal bool IsUpdate(SoftwareUpdateInfo Update)
        {
            if (IsValidUpdate(Update))
            {
                //Compare with the current version
                if (Update.BuildVersion > mCurrentVersion)
                    return true;
            }

            return false;
        }

        internal SoftwareUpdateInfo SoftwareUpdate { get { return mLatestUpdate; } set { mLatestUpdate = value; } }
        internal bool UpdateHasBeenFound { get { return mUpdateHasBeenFound; } set { mUpdateHasBeenFound = value; } }
    }
}
