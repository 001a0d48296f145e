namespace R64_PVZL.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("R64_PVZL.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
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
        
        /// <summary>
        ///   Ищет локализованную строку главного каталога программы.
        /// </summary>
        internal static string MainDir {
            get {
                return ResourceManager.GetString("MainDir", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Протоколы ретома ВЧ64 Графиков (*.PRtmGrph)|*.PRtmGrph.
        /// </summary>
        internal static string strFilter_Ext_Graph {
            get {
                return ResourceManager.GetString("strFilter_Ext_Graph", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заводской протокол ретома ВЧ64 (*.PRtmB64)|*.PRtmB64.
        /// </summary>
        internal static string strFilter_Ext_Z_BX {
            get {
                return ResourceManager.GetString("strFilter_Ext_Z_BX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Протокол графиков.
        /// </summary>
        internal static string strFilter_Graph {
            get {
                return ResourceManager.GetString("strFilter_Graph", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заводской протокол.
        /// </summary>
        internal static string strFilter_Z_BX {
            get {
                return ResourceManager.GetString("strFilter_Z_BX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to dynamics (check_15's temp folder).
        /// </summary>
        internal static string str_Dynamics {
            get {
                return ResourceManager.GetString("str_Dynamics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to retomhf64 (check_15's temp folder).
        /// </summary>
        internal static string str_RetomHF64 {
            get {
                return ResourceManager.GetString("str_RetomHF64", resourceCulture);
            }
        }
    }
}
