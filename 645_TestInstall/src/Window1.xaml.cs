/*
 * When the window loads, it may run a helper executable and wait for it to finish. It then shows
 * an image from the assembly's folder. Next it reads the Port and AliasReport settings from
 * fastdb.xml, and if both are non-empty it publishes a SysObject for .NET Remoting under that
 * alias. Any failure along the way is shown in a message box.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevExpress.XtraReports.UI;
using System.Diagnostics;
using System.Xml.Linq;
using SysLib;
using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;

namespace TestInstall
{
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window
	{
		public Window1()
		{
			this.InitializeComponent();
			txtPasswordBox.Focus();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{				
				XtraReport report = new XtraReport();

				if (File.Exists("XbapPermFix.exe") == true)
				{
					Process p = new Process();
					p.StartInfo.FileName = "XbapPermFix.exe";
					p.Start();
					// Blocks until the helper exits, so the steps below run only after it
					// finishes.
					p.WaitForExit();					
				}

				string path = Assembly.GetExecutingAssembly().Location;
				// Keeps everything up to and including the last backslash, e.g.
				// C:\App\TestInstall.exe becomes C:\App\.
				path = path.Substring(0, path.LastIndexOf("\\") + 1);

				img.Source = new BitmapImage(new Uri(path + @"\ImageProcess\01.he thong.png"));
				if (File.Exists(path + "fastdb.xml") == true)
				{
					String port = "";
					String alias = "";

					XDocument document = XDocument.Load(path + "fastdb.xml");
					var root = document.Element("configuration");	
					var settings = root.Elements("Setting");
					foreach (var setting in settings)
					{						
						// A Setting without a name or value attribute throws here, and repeated
						// names keep the last value.
						switch (setting.Attribute("name").Value)
						{
							case "Port":
								port = setting.Attribute("value").Value;
								break;
							case "AliasReport":
								alias = setting.Attribute("value").Value;								
								break;	
						}

					}


					if ((String.IsNullOrEmpty(port) == false) && (String.IsNullOrEmpty(alias) == false))
					{
						var clientProvider = (IClientChannelSinkProvider)null;
						var serverProvider = new BinaryServerFormatterSinkProvider();
						serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
						var props = new Hashtable();
						// A non-numeric port throws here, and the catch below reports it.
						props["port"] = Convert.ToInt32(port);
						props["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
						var chanel = new TcpChannel(props, clientProvider, serverProvider);
						var obj = new SysObject();
						// Publishes the object with the alias as its remoting URI.
						RemotingServices.Marshal(obj, alias);
					}
				}								
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);			
			}
		}
	}
}
