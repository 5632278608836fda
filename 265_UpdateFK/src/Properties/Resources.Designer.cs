namespace UpdateFK.Properties {
    /// <summary>
    ///   Lớp tài nguyên dạng mạnh này dùng để tra cứu chuỗi đã bản địa hóa, v.v...
    /// </summary>
    // Lớp này được Lớp công cụ tạo tự động thông qua một công cụ
    //  chẳng hạn như ResGen hoặc Visual Studio.
    // Để thêm hoặc loại bỏ thành viên, hãy chỉnh sửa tệp .ResX của bạn, sau đó chạy lại ResGen
    // với tùy chọn /str của bạn hoặc xây dựng lại dự án VS của bạn.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Trả về đối tượng ResourceManager được bộ nhớ cache bởi lớp này. Cho phép
        ///   truy nhập các phiên bản tài nguyên được bộ nhớ cache của lớp này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UpdateFK.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Ghi đè thuộc tính CurrentUICulture của bộ nhớ cache tài nguyên hiện thời,
        ///   được thực hiện bởi lớp tài nguyên dạng mạnh này.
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
    }
}
