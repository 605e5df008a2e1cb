namespace IxvoVex.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("IxvoVex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Icon drawn at the electrodes with the lowest value.
        /// </summary>
        internal static global::System.Drawing.Bitmap is_ok {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("is_ok", resourceCulture)));
            }
        }
        
        /// <summary>
        ///   Icon drawn at the electrodes with the highest value.
        /// </summary>
        internal static global::System.Drawing.Bitmap is_interpolated {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("is_interpolated", resourceCulture)));
            }
        }
    }
}
