namespace DALDANEX.GaldaRel.ApiClient.Resources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class GatewayApiClientResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GatewayApiClientResource() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DALDANEX.GaldaRel.ApiClient.Resources.GatewayApiClientResource", typeof(GatewayApiClientResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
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
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices__GeneralError ähnelt.
        /// </summary>
        public static string ExposeDevices__GeneralError {
            get {
                return ResourceManager.GetString("ExposeDevices__GeneralError", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_CentralUnitTimeout ähnelt.
        /// </summary>
        public static string ExposeDevices_CentralUnitTimeout {
            get {
                return ResourceManager.GetString("ExposeDevices_CentralUnitTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_DeviceDiscoveryFailed ähnelt.
        /// </summary>
        public static string ExposeDevices_DeviceDiscoveryFailed {
            get {
                return ResourceManager.GetString("ExposeDevices_DeviceDiscoveryFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_ExposeFailed ähnelt.
        /// </summary>
        public static string ExposeDevices_ExposeFailed {
            get {
                return ResourceManager.GetString("ExposeDevices_ExposeFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_GatewayNotInitialized ähnelt.
        /// </summary>
        public static string ExposeDevices_GatewayNotInitialized {
            get {
                return ResourceManager.GetString("ExposeDevices_GatewayNotInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_InternalError ähnelt.
        /// </summary>
        public static string ExposeDevices_InternalError {
            get {
                return ResourceManager.GetString("ExposeDevices_InternalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_NoDevicesAvailable ähnelt.
        /// </summary>
        public static string ExposeDevices_NoDevicesAvailable {
            get {
                return ResourceManager.GetString("ExposeDevices_NoDevicesAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_NothingToExpose ähnelt.
        /// </summary>
        public static string ExposeDevices_NothingToExpose {
            get {
                return ResourceManager.GetString("ExposeDevices_NothingToExpose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_RegaError ähnelt.
        /// </summary>
        public static string ExposeDevices_RegaError {
            get {
                return ResourceManager.GetString("ExposeDevices_RegaError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_Success ähnelt.
        /// </summary>
        public static string ExposeDevices_Success {
            get {
                return ResourceManager.GetString("ExposeDevices_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_XmlApiAuthorizationFailed ähnelt.
        /// </summary>
        public static string ExposeDevices_XmlApiAuthorizationFailed {
            get {
                return ResourceManager.GetString("ExposeDevices_XmlApiAuthorizationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_XmlApiFailure ähnelt.
        /// </summary>
        public static string ExposeDevices_XmlApiFailure {
            get {
                return ResourceManager.GetString("ExposeDevices_XmlApiFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_XmlApiNotInstalled ähnelt.
        /// </summary>
        public static string ExposeDevices_XmlApiNotInstalled {
            get {
                return ResourceManager.GetString("ExposeDevices_XmlApiNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExposeDevices_XmlApiVersionNotSupported ähnelt.
        /// </summary>
        public static string ExposeDevices_XmlApiVersionNotSupported {
            get {
                return ResourceManager.GetString("ExposeDevices_XmlApiVersionNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die General_NetworkFailure ähnelt.
        /// </summary>
        public static string General_NetworkFailure {
            get {
                return ResourceManager.GetString("General_NetworkFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RequestResult_Forbidden ähnelt.
        /// </summary>
        public static string RequestResult_Forbidden {
            get {
                return ResourceManager.GetString("RequestResult_Forbidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RequestResult_Unauthorized ähnelt.
        /// </summary>
        public static string RequestResult_Unauthorized {
            get {
                return ResourceManager.GetString("RequestResult_Unauthorized", resourceCulture);
            }
        }
    }
}
