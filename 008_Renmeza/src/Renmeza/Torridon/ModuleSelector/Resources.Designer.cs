namespace Renmeza.Torridon.ModuleSelector {

    /// <summary>
    ///   A strongly-typed resource class, for looking up the selector's images.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Renmeza.Torridon.ModuleSelector.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Add {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Add"))); }
        }

        internal static System.Drawing.Bitmap refresh {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("refresh"))); }
        }

        internal static System.Drawing.Bitmap Blank {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Blank"))); }
        }

        internal static System.Drawing.Bitmap Favourite {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Favourite"))); }
        }

        internal static System.Drawing.Bitmap NotFavourite {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("NotFavourite"))); }
        }

        internal static System.Drawing.Bitmap Locked {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Locked"))); }
        }

        internal static System.Drawing.Bitmap Error {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Error"))); }
        }

        internal static System.Drawing.Bitmap UpdateIcon {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("UpdateIcon"))); }
        }

        internal static System.Drawing.Bitmap IncompleteDevice {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("IncompleteDevice"))); }
        }

        internal static System.Drawing.Bitmap DoubleDownArrow {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("DoubleDownArrow"))); }
        }

        internal static System.Drawing.Bitmap DoubleUpArrow {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("DoubleUpArrow"))); }
        }

        internal static System.Drawing.Bitmap Preference {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Preference"))); }
        }

        internal static System.Drawing.Bitmap Enabled {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Enabled"))); }
        }

        internal static System.Drawing.Bitmap Disabled {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Disabled"))); }
        }
    }
}
