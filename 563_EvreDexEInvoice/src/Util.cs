/*
 * Builds a SOAP client at run time from a service's WSDL and calls one of its methods by name.
 * Invoke sets process-wide TLS settings through AcceptAllTlsConnection, imports the downloaded
 * WSDL with the SOAP 1.2 binding, and compiles it in memory. It then creates the named class, sets
 * Proxy and Timeout through SetPropertyObjectValue, and invokes the method. Every failure yields
 * null, so a failure looks the same as a method that returned null.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;


namespace EvreDex.EInvoice
{
	public class Util
	{
		const SslProtocols _Tls12        = SslProtocols.Tls12;
		const SslProtocols _Tls13        = (SslProtocols)12288;

		const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
		const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;
		/// <summary>
		/// 呼叫外部函數
		/// </summary>
		/// <param name="proxyServer">Proxy</param>
		/// <param name="servicePath">函數位置</param>
		/// <param name="serviceName">Class Name</param>
		/// <param name="methodName">Method Name</param>
		/// <param name="args">傳入參數</param>
		/// <returns>回傳值</returns>
		public static object Invoke(string proxyServer, string servicePath, string serviceName,
			string methodName, object[] args)
		{
			try
			{
				// Runs first so that the certificate check and protocol setting also cover the
				// WSDL download.
				AcceptAllTlsConnection();

				WebClient client = new WebClient();
				WebProxy proxy = null;
				try
				{
					if (!String.IsNullOrEmpty(proxyServer))
					{
						proxy = new WebProxy(proxyServer, true);
						client.Proxy = proxy;
					}
				}
				catch
				{
					// An invalid proxy address leaves the request going out without a proxy,
					// rather than failing the call.
					proxy = null;
				}

				Stream stream = client.OpenRead(servicePath + "?wsdl");
				ServiceDescription description = ServiceDescription.Read(stream);
				ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
				importer.ProtocolName = "Soap12";
				importer.AddServiceDescription(description, null, null);
				importer.Style = ServiceDescriptionImportStyle.Client;
				importer.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;
				
				CodeNamespace cn = new CodeNamespace();
				CodeCompileUnit ccu = new CodeCompileUnit();
				ccu.Namespaces.Add(cn);
				
				ServiceDescriptionImportWarnings warnings = importer.Import(cn, ccu);
				// Any import warning, not only an error, ends the call with null.
				if (warnings == 0)
				{
					CodeDomProvider csc = CodeDomProvider.CreateProvider("C#");
					string[] rf = new string[] {"System.dll", "System.Web.Services.dll", 
											    "System.Web.dll", "System.Xml.dll",
											    "System.Data.dll"};
					CompilerParameters cp = new CompilerParameters(rf);
					cp.GenerateInMemory = true;
					
					CompilerResults crs = csc.CompileAssemblyFromDom(cp, ccu);
					if (crs.Errors.Count > 0)
						return null;

					// The generated code sits in an unnamed namespace, so serviceName is the bare
					// class name; an unknown class or method causes a null reference below, which
					// the outer catch turns into null.
					Object instance = crs.CompiledAssembly.CreateInstance(serviceName);
					try
					{
						if (proxy != null)
							SetPropertyObjectValue(ref instance, "Proxy", proxy);
					}
					catch (Exception ex)
					{

					}
					
					// On a generated SOAP proxy, Timeout is in milliseconds, so 60,000,000 allows
					// 60,000 seconds.
					SetPropertyObjectValue(ref instance, "Timeout", 60000000);
					
					Type type = instance.GetType();
					MethodInfo method = type.GetMethod(methodName);					
					object retval = method.Invoke(instance, args);
					return retval;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		static void SetPropertyObjectValue(ref object obj, string name, object value)
		{
			if (obj == null)
				return;
			
			try
			{
				PropertyInfo field = obj.GetType().GetProperty(name);
				if (field != null)
				{
					field.SetValue(obj, value, null);
				}
			}
			catch (Exception ex)
			{
			}
		}

		//*不要掉了這一行
		internal static void AcceptAllTlsConnection()
		{
			try
			{
				// Sets static ServicePointManager state, which affects every later connection in
				// the process.
				ServicePointManager.ServerCertificateValidationCallback = CustomizeAcceptAllCertifications;
			}
			catch (Exception ex)
			{
			}
			
			try
			{
				// Replaces the allowed protocol set with TLS 1.2 alone, rather than adding TLS 1.2
				// to it.
				ServicePointManager.SecurityProtocol = Tls12;
			}
			catch (Exception e)
			{
			}
		}
		
		static bool CustomizeAcceptAllCertifications(
			   	object sender
				, X509Certificate certification
			  	, X509Chain chain
				, SslPolicyErrors sslPolicyErrors
		)
		{  
			// Accepts a server certificate only when validation reported no errors.
			return sslPolicyErrors == SslPolicyErrors.None;  
		}	
  }
}
