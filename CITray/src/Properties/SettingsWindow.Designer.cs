namespace CI.Tray.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Този клас е генериран автоматично от StronglyTypedResourceBuilder
    // клас чрез инструмент като ResGen или Visual Studio.
    // За да се добави или премахне членът, редактирайте .ResX файла след което стартирайте отново ResGen
    // с опцията /str или пребилдвайте вашият VS проект.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SettingsWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SettingsWindow() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CI.Tray.Properties.SettingsWindow", typeof(SettingsWindow).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All projects registered in the server 
        ///are displayed as tree. 
        ///If unchecked project names are displayed as simple list..
        /// </summary>
        public static string branchesCheckBoxCaption {
            get {
                return ResourceManager.GetString("branchesCheckBoxCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project names are displayed as simple list in the tray menu..
        /// </summary>
        public static string listRadioButtonCaption {
            get {
                return ResourceManager.GetString("listRadioButtonCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only root projects are displayed in the tray menu..
        /// </summary>
        public static string onlyMainProjectsCheckBox {
            get {
                return ResourceManager.GetString("onlyMainProjectsCheckBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password:.
        /// </summary>
        public static string passwordCaption {
            get {
                return ResourceManager.GetString("passwordCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tray Settings.
        /// </summary>
        public static string title {
            get {
                return ResourceManager.GetString("title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All projects registered in the server are displayed as tree..
        /// </summary>
        public static string treeRadioButtonCaption {
            get {
                return ResourceManager.GetString("treeRadioButtonCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server address:.
        /// </summary>
        public static string urlCaption {
            get {
                return ResourceManager.GetString("urlCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login username:.
        /// </summary>
        public static string userNameCaption {
            get {
                return ResourceManager.GetString("userNameCaption", resourceCulture);
            }
        }
    }
}
