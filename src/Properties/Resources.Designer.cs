namespace RenneBex.Properties {
    /// <summary>
    ///   Lớp tài nguyên chuỗi được định kiểu mạnh, dùng để tra cứu bản dịch đã bản địa hóa v.v...
    /// </summary>
    // Lớp này được công cụ lớp StronglyTypedResourceBuilder
    // được công cụ như ResGen hoặc Visual Studio tạo tự động.
    // Để thêm hoặc loại bỏ thành viên, hãy chỉnh sửa tệp .ResX rồi chạy lại ResGen
    // với tùy chọn /str hoặc xây dựng lại dự án VS của bạn.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Trả về thể hiện ResourceManager được cache bởi lớp này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RenneBex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Ghi đè thuộc tính CurrentUICulture của luồng hiện tại cho tất cả
        ///   tra cứu tài nguyên bằng lớp tài nguyên chuỗi được định kiểu mạnh này.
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
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap _checked {
            get {
                object obj = ResourceManager.GetObject("checked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap askButton {
            get {
                object obj = ResourceManager.GetObject("askButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap askButton1 {
            get {
                object obj = ResourceManager.GetObject("askButton1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap backbtn {
            get {
                object obj = ResourceManager.GetObject("backbtn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap chatbubble {
            get {
                object obj = ResourceManager.GetObject("chatbubble", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap choosebutton {
            get {
                object obj = ResourceManager.GetObject("choosebutton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap close_small {
            get {
                object obj = ResourceManager.GetObject("close_small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap dangnhap {
            get {
                object obj = ResourceManager.GetObject("dangnhap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap dangnhap_click {
            get {
                object obj = ResourceManager.GetObject("dangnhap_click", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap design_login {
            get {
                object obj = ResourceManager.GetObject("design_login", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap design_mainform_background {
            get {
                object obj = ResourceManager.GetObject("design_mainform_background", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap design_mainform_background1 {
            get {
                object obj = ResourceManager.GetObject("design_mainform_background1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap design_mainform_background2 {
            get {
                object obj = ResourceManager.GetObject("design_mainform_background2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap design_mainform_startBT {
            get {
                object obj = ResourceManager.GetObject("design_mainform_startBT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap design_mainform_startBT_select {
            get {
                object obj = ResourceManager.GetObject("design_mainform_startBT_select", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap giahan {
            get {
                object obj = ResourceManager.GetObject("giahan", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap giahan_click {
            get {
                object obj = ResourceManager.GetObject("giahan_click", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap leftnews {
            get {
                object obj = ResourceManager.GetObject("leftnews", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap logo_white {
            get {
                object obj = ResourceManager.GetObject("logo white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap logo_white___Copy {
            get {
                object obj = ResourceManager.GetObject("logo white - Copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap logo_white___Copy1 {
            get {
                object obj = ResourceManager.GetObject("logo white - Copy1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap logout {
            get {
                object obj = ResourceManager.GetObject("logout", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap minimized {
            get {
                object obj = ResourceManager.GetObject("minimized", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap right_top_news {
            get {
                object obj = ResourceManager.GetObject("right-top-news", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap right_top_news___Copy {
            get {
                object obj = ResourceManager.GetObject("right-top-news - Copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap right_top_news___Copy1 {
            get {
                object obj = ResourceManager.GetObject("right-top-news - Copy1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap select_btoon {
            get {
                object obj = ResourceManager.GetObject("select_btoon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Untitled_2 {
            get {
                object obj = ResourceManager.GetObject("Untitled-2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một tài nguyên kiểu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Untitled_21 {
            get {
                object obj = ResourceManager.GetObject("Untitled-21", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
