namespace TorridonTerminal.Properties {

    /// <summary>
    ///   The program's embedded art (Properties/Resources.resx).
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("TorridonTerminal.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon Terminal {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("Terminal"))); }
        }

        internal static global::System.Drawing.Bitmap Menu {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Menu"))); }
        }
    }
}
