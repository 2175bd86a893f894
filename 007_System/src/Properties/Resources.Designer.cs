namespace Shared.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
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
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Shared.UI.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string strOk {
            get {
                return ResourceManager.GetString("strOk", resourceCulture);
            }
        }

        internal static string strCancel {
            get {
                return ResourceManager.GetString("strCancel", resourceCulture);
            }
        }

        internal static string strYes {
            get {
                return ResourceManager.GetString("strYes", resourceCulture);
            }
        }

        internal static string strNo {
            get {
                return ResourceManager.GetString("strNo", resourceCulture);
            }
        }

        internal static string strAbort {
            get {
                return ResourceManager.GetString("strAbort", resourceCulture);
            }
        }

        internal static string strRetry {
            get {
                return ResourceManager.GetString("strRetry", resourceCulture);
            }
        }

        internal static string strIgnore {
            get {
                return ResourceManager.GetString("strIgnore", resourceCulture);
            }
        }

        internal static string strFeedback {
            get {
                return ResourceManager.GetString("strFeedback", resourceCulture);
            }
        }
    }
}
