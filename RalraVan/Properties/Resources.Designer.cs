namespace RalraVan.Properties {
    /// <summary>
    ///   Клас ресурсів, отриманий як типізований результуючий клас зі зв'язкою ресурсів, такий як LocalizedResources.
    ///   Щоб додати чи видалити член, відредагуйте файл .ResX, а потім перезапустіть ResGen, щоби
    ///   створити цей клас знову, маючи команду компіляції VS.Net або run "ResGen /str Resources.resx"
    ///   (з підказки DOS).
    /// </summary>
    // Цей клас було створено за допомогою StronglyTypedResourceBuilder
    // з програмою StronglyTypedResourceBuilder.
    // Щоб додати чи видалити член, відредагуйте файл .ResX, а потім запустіть ReGen
    // за допомогою параметра /str або перезапустить Visual Studio.
    //
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Повертає кешований екземпляр ResourceManager, використаний цим класом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalraVan.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перевизначає властивість CurrentUICulture поточного потоку для всіх
        ///   пошуків ресурсів з використанням цього класу ресурсів убезпеченого типу.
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
        ///   Шукає локалізований ресурс типу System.Drawing.Icon.
        /// </summary>
        public static System.Drawing.Icon Panel {
            get {
                object obj = ResourceManager.GetObject("Panel", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
