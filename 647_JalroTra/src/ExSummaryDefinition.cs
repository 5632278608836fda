/*
 * Sets the number format of grid summaries in two ways. Format holds a bare format that is wrapped
 * into "{0:…}". StringFormat2 holds a full format string that replaces StringFormat unless the
 * application language code is "V". Values are formatted with the current thread culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using Infragistics.Windows.DataPresenter;

using LordeVik;
using SmWinMessage;
using SmInfakApp;

namespace JalroTra
{
	public class ExSummaryDefinition : SummaryDefinition
	{
		public static readonly DependencyProperty StringFormat2Property = DependencyProperty.Register("StringFormat2", typeof(string), typeof(ExSummaryDefinition),
			new UIPropertyMetadata(string.Empty, OnStringFormat2Changed));

		public string StringFormat2
		{
			get { return (string)GetValue(StringFormat2Property); }
			set { SetValue(StringFormat2Property, value); }
		}

		private static void OnStringFormat2Changed(object sender, DependencyPropertyChangedEventArgs args)
		{
			var isd = sender as ExSummaryDefinition;
			// Nothing changes while the language code or the new StringFormat2 is empty.
			if (string.IsNullOrEmpty(StartupBase.M_LAN) || string.IsNullOrEmpty(isd.StringFormat2)) return;
			if (!StartupBase.M_LAN.Equals("V"))
			{
				isd.StringFormat = isd.StringFormat2;
			}
		}

		public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(ExSummaryDefinition),
		   new PropertyMetadata(string.Empty, OnFormatChanged));

		public string Format
		{
			get { return (string)GetValue(FormatProperty); }
			set { SetValue(FormatProperty, value); }
		}

		private static void OnFormatChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			((ExSummaryDefinition)sender).StringFormat = "{0:" + args.NewValue + "}";
		}

		public ExSummaryDefinition()
			: base()
		{
			StringFormatProvider = (IFormatProvider)Thread.CurrentThread.CurrentCulture;
		}
	}
}
