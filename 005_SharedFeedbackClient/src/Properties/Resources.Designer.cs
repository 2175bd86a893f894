namespace Shared.FeedbackClient.Properties {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Shared.FeedbackClient.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string strInvalidInput {
            get {
                return ResourceManager.GetString("strInvalidInput", resourceCulture);
            }
        }

        internal static string strValidNameAndMail {
            get {
                return ResourceManager.GetString("strValidNameAndMail", resourceCulture);
            }
        }

        internal static string strTaglineAndDescription {
            get {
                return ResourceManager.GetString("strTaglineAndDescription", resourceCulture);
            }
        }

        internal static string strTransmissionOk {
            get {
                return ResourceManager.GetString("strTransmissionOk", resourceCulture);
            }
        }

        internal static string strThanks {
            get {
                return ResourceManager.GetString("strThanks", resourceCulture);
            }
        }

        internal static string strTransmissionError {
            get {
                return ResourceManager.GetString("strTransmissionError", resourceCulture);
            }
        }

        internal static string strFailedToTransmit {
            get {
                return ResourceManager.GetString("strFailedToTransmit", resourceCulture);
            }
        }
    }
}
