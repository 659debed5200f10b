namespace TestMonkey.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up the program's icons and images.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("TestMonkey.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon TestMonkey {
            get { return ((System.Drawing.Icon)(ResourceManager.GetObject("TestMonkey"))); }
        }

        internal static System.Drawing.Bitmap Menu {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Menu"))); }
        }

        internal static System.Drawing.Bitmap GlitchTiming {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("GlitchTiming"))); }
        }

        internal static System.Drawing.Bitmap GlitchTimingAdv {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("GlitchTimingAdv"))); }
        }

        internal static System.Drawing.Bitmap RenmezaLogo_Dim {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("RenmezaLogo_Dim"))); }
        }
    }
}
