#pragma warning disable 1591

namespace DorteLor.Droid {
    public partial class Resource {
        /// <summary>
        /// Resource file that is stored under the Resources/layout folder.
        /// </summary>
        public class Layout {
            public const int Tabbar=2130903040;
            public const int Toolbar=2130903041;
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Layout() {
            }
        }
        /// <summary>
        /// Resource file that is stored under the Resources/xml folder.
        /// </summary>
        public class Xml {
            public const int network_security_config=2131230720;
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Xml() {
            }
        }
        /// <summary>
        /// Resource file that is stored under the Resources/values folder.
        /// </summary>
        public partial class Style {
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
