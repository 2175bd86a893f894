namespace Shared.ProxyClient.Properties {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Shared.ProxyClient.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string strError {
            get {
                return ResourceManager.GetString("strError", resourceCulture);
            }
        }

        internal static string strInputError {
            get {
                return ResourceManager.GetString("strInputError", resourceCulture);
            }
        }

        internal static string strProxyConfigurationUrlMissing {
            get {
                return ResourceManager.GetString("strProxyConfigurationUrlMissing", resourceCulture);
            }
        }

        internal static string strProxyHostOrPortMissing {
            get {
                return ResourceManager.GetString("strProxyHostOrPortMissing", resourceCulture);
            }
        }

        internal static string strUsernameOrPasswordMissing {
            get {
                return ResourceManager.GetString("strUsernameOrPasswordMissing", resourceCulture);
            }
        }

        internal static string strProxyTestUrlMissing {
            get {
                return ResourceManager.GetString("strProxyTestUrlMissing", resourceCulture);
            }
        }

        internal static string strProxyTestCreatingRequest {
            get {
                return ResourceManager.GetString("strProxyTestCreatingRequest", resourceCulture);
            }
        }

        internal static string strProxyTestConnectionTest {
            get {
                return ResourceManager.GetString("strProxyTestConnectionTest", resourceCulture);
            }
        }

        internal static string strProxyTestSucceeded {
            get {
                return ResourceManager.GetString("strProxyTestSucceeded", resourceCulture);
            }
        }

        internal static string strProxyTestFailed {
            get {
                return ResourceManager.GetString("strProxyTestFailed", resourceCulture);
            }
        }

        internal static string strProxyBasicAuthWarning {
            get {
                return ResourceManager.GetString("strProxyBasicAuthWarning", resourceCulture);
            }
        }
    }
}
