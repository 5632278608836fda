/*
 * Defines an attached string property HelpId, defaulting to empty, and resolves a form's help key
 * from it, falling back to the form's LanguageID.
 */
namespace JalroTra
{
	using System.Windows;
	using System.Windows.Resources;
	using System.Windows.Controls;

	public sealed class ContextHelp : DependencyObject
	{
		public static readonly DependencyProperty HelpIdProperty =
			DependencyProperty.RegisterAttached("HelpId", typeof(string), typeof(ContextHelp), new UIPropertyMetadata(""));

		public static string GetHelpId(DependencyObject obj)
		{
			return (string)obj.GetValue(HelpIdProperty);
		}

		public static void SetHelpId(DependencyObject obj, string value)
		{
			obj.SetValue(HelpIdProperty, value);
		}

		public static string GetContextHelpId(Form form)
		{
			if (form == null)
			{
				return "";
			}
			string lnTag = ContextHelp.GetHelpId(form);
			// An unset or empty HelpId both fall back, so HelpId cannot be used to force an empty
			// key.
			if (string.IsNullOrEmpty(lnTag))
			{
				return form.LanguageID;
			}
			return lnTag;
		}
	}
}
