/*
 * Typed access to the application's settings, of which LastInvoiceNoList is kept per user. Default
 * is one synchronized instance shared across the whole process, so reads and writes from several
 * threads are serialized.
 */
namespace Selvaren.Net.Properties {
    
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the new instance for thread-safe access. Changes made through it
        /// persist only after Save is called on it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// "address-serial" of the last invoice read from each scale.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection LastInvoiceNoList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["LastInvoiceNoList"]));
            }
            set {
                this["LastInvoiceNoList"] = value;
            }
        }
    }
}
