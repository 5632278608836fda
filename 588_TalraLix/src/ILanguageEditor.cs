using System.Windows;

namespace TalraLix
{
    /// <summary>
    /// Interface یک رابط برای ثبت ترجمه
    /// زمانی که سطر ثبت کردن ترجمه را کلیک می کنید
    /// کاربر می تواند با ارسال فرم جاری یک صفحه نمایش ترجمه داده شده ارائه دهد
    /// یا اطلاعات فرم جاری مدل را نمایش دهد
    /// </summary>
    public interface ILanguageEditor
    {
        /// <summary>
        /// LanguageProvider reloads and reapplies captions as soon as this returns.
        /// </summary>
        void ShowEditor(Window winForm, string winId);

    }
}
