namespace Branelor.DigitalEventTool.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Branelor.DigitalEventTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Play {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Play")));
            }
        }

        internal static global::System.Drawing.Bitmap Stop {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Stop")));
            }
        }

        internal static global::System.Drawing.Bitmap Refresh {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Refresh")));
            }
        }

        internal static global::System.Drawing.Bitmap Maximize {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Maximize")));
            }
        }

        internal static global::System.Drawing.Bitmap jn {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("jn")));
            }
        }

        internal static global::System.Drawing.Bitmap jl {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("jl")));
            }
        }
    }
}
