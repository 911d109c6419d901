namespace VelmeRaPlayer.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直してください。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelmeRaPlayer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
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
        ///   (バイト型の) System.Byte[] に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] tbp_erase {
            get {
                object obj = ResourceManager.GetObject("tbp_erase", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_erase1 {
            get {
                object obj = ResourceManager.GetObject("tbp_erase1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Icon に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Icon tbp_icon {
            get {
                object obj = ResourceManager.GetObject("tbp_icon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_initial {
            get {
                object obj = ResourceManager.GetObject("tbp_initial", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_logo {
            get {
                object obj = ResourceManager.GetObject("tbp_logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_mute {
            get {
                object obj = ResourceManager.GetObject("tbp_mute", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_next {
            get {
                object obj = ResourceManager.GetObject("tbp_next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_passkey {
            get {
                object obj = ResourceManager.GetObject("tbp_passkey", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_pause {
            get {
                object obj = ResourceManager.GetObject("tbp_pause", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   (バイト型の) System.Byte[] に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] tbp_pen {
            get {
                object obj = ResourceManager.GetObject("tbp_pen", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_pen1 {
            get {
                object obj = ResourceManager.GetObject("tbp_pen1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_play {
            get {
                object obj = ResourceManager.GetObject("tbp_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_prev {
            get {
                object obj = ResourceManager.GetObject("tbp_prev", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_repeat_off {
            get {
                object obj = ResourceManager.GetObject("tbp_repeat_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_repeat_on {
            get {
                object obj = ResourceManager.GetObject("tbp_repeat_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scbig {
            get {
                object obj = ResourceManager.GetObject("tbp_scbig", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scble {
            get {
                object obj = ResourceManager.GetObject("tbp_scble", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scblk {
            get {
                object obj = ResourceManager.GetObject("tbp_scblk", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scgrn {
            get {
                object obj = ResourceManager.GetObject("tbp_scgrn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scmid {
            get {
                object obj = ResourceManager.GetObject("tbp_scmid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scmin {
            get {
                object obj = ResourceManager.GetObject("tbp_scmin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scred {
            get {
                object obj = ResourceManager.GetObject("tbp_scred", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_scyel {
            get {
                object obj = ResourceManager.GetObject("tbp_scyel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_speed {
            get {
                object obj = ResourceManager.GetObject("tbp_speed", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_stop {
            get {
                object obj = ResourceManager.GetObject("tbp_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_top {
            get {
                object obj = ResourceManager.GetObject("tbp_top", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   type System.Drawing.Bitmap に類似した型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap tbp_volume {
            get {
                object obj = ResourceManager.GetObject("tbp_volume", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
