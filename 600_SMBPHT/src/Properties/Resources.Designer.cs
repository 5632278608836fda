namespace SMBPHT.Properties {
    /// <summary>
    ///   Một lớp kiểu tài nguyên mạnh để tra cứu các chuỗi cục bộ ...v.v
    /// </summary>
    // Lớp này được Lớp Công cụ StronglyTypedResourceBuilder
    // được tạo tự động thông qua một công cụ chẳng hạn như ResGen hoặc Visual Studio.
    // Để thêm hoặc gỡ bỏ một thành viên, hãy chỉnh sửa tệp .ResX và sau đó chạy lại ResGen
    // với tùy chọn /str của nó hoặc xây dựng lại VS dự án của bạn.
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
        ///   Trả về bộ mục RESOURCE ManagerResource ManagerResource đã cached được sử dụng bởi lớp này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SMBPHT.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Ghi đè thuộc tính CurrentUICulture của luồng hiện hành cho tất cả
        ///   những lần tra cứu tài nguyên có kiểu mạnh bằng cách sử dụng lớp Resource ManagerResource Manager này.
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
