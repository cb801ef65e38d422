namespace BrivoRia.Properties {
    
    
    /// <summary>
    /// Images of the program's windows (blank placeholders, see Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BrivoRia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_setting_301 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_setting_301")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_shutdown_30 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_shutdown_30")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_usb_30 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_usb_30")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_trash_can_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_trash_can_16")));
            }
        }
        
        internal static global::System.Drawing.Bitmap Icon6700 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Icon6700")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_industrial_scales_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_industrial_scales_16")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_database_view_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_database_view_16")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_save_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_save_16")));
            }
        }
        
        internal static global::System.Drawing.Bitmap icons8_close_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("icons8_close_16")));
            }
        }
        
        internal static global::System.Drawing.Bitmap accept {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("accept")));
            }
        }
        
        internal static global::System.Drawing.Bitmap cancel {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("cancel")));
            }
        }
    }
}
