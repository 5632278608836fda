/*
 * Shows a base64-encoded PDF in the default browser through a short-lived local HTTP server.
 * OpenPdf starts StartTemporaryWebServer on a background thread. That method picks the first free
 * loopback port from 8080 upward, starts an HttpListener there, opens the browser at that URL and
 * hands request handling to a second background thread. That thread answers the first request with
 * an HTML page that embeds the PDF as a data URI in an iframe and adds a download link, and it
 * answers later requests with 404. It stops when the page's script calls /pdf-loaded, and
 * StopServer can also end the latest listener from outside.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;

namespace FA11Einvoice
{
	public class Base64PdfViewer
	{
		private HttpListener listener;
		
		/// <summary>
		/// Probes a port by briefly binding a TcpListener to the loopback address, and a
		/// SocketException from Start means the port is in use. The listener is stopped in finally
		/// either way, so the port is free again before the caller binds it.
		/// </summary>
		public bool IsPortAvailable(int port)
		{
			bool isAvailable = true;
			TcpListener tcpListener = null;

			try
			{
				tcpListener = new TcpListener(IPAddress.Loopback, port);
				tcpListener.Start();
			}
			catch (SocketException)
			{
				isAvailable = false;
			}
			finally
			{
				tcpListener?.Stop();
			}

			return isAvailable;
		}
		
		/// <summary>
		/// Returns true as soon as the server thread starts, without waiting for the browser or the
		/// server. Exceptions thrown on that thread never reach this caller.
		/// </summary>
		public bool OpenPdf(string base64String, string fileName)
		{
			new Thread(() => StartTemporaryWebServer(base64String, fileName)) { IsBackground = true }.Start();
			return true;
		}

        /// <summary>
        /// Set by the request thread once the page reports that the iframe loaded. It is never
        /// reset between calls.
        /// </summary>
        private bool pdfLoadedSuccessfully = false;
        /// <summary>
        /// Returns once the request thread has been started, and request handling carries on after
        /// that.
        /// </summary>
        private bool StartTemporaryWebServer(string base64String, string fileName)
		{
			// Khởi động HttpListener
			HttpListener serverListener = new HttpListener();
			// Overwrites the field, so StopServer only reaches the server from the most recent
			// OpenPdf call.
			listener = serverListener;
			// Tìm cổng khả dụng đầu tiên, bắt đầu từ 8080
			int port = 8080;
			// Example: if 8080 and 8081 are taken but 8082 is free, the loop ends with port 8082.
			// Past 65535 the exception is thrown on this background thread.
			while (!IsPortAvailable(port))
			{
				port++;

				// Tránh vòng lặp vô hạn
				if (port > 65535)
				{
					throw new Exception("Không thể tìm thấy cổng khả dụng trong phạm vi cho phép.");
				}
			}

			// The same base URL serves as the listener prefix, the browser address and the target
			// of the page's fetch to pdf-loaded, so all three must stay identical.
			string url = $"http://localhost:{port}/";
			serverListener.Prefixes.Add(url);
			serverListener.Start();
			string title = fileName;
			// Double quotes and dots become underscores, so "inv.01" turns into "inv_01". This
			// title is also the download file name.
			title = title.Replace('"', '_').Replace(".", "_");
			// Slashes in the culture's short date pattern become dashes, so the appended date adds
			// no path separators to the download name.
			title = title + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
			// Mở trình duyệt để hiển thị PDF
			Process process = OpenBrowser(url);

			// Only the first page request is sent the HTML. The flag lives in the request thread's
			// closure.
			bool tempFileOpened = false;

			// Chạy trong thread riêng biệt để không block UI
			new Thread(() =>
			{
				try
				{
                    // GetContext blocks until a request arrives. Stopping the listener, for
                    // example from StopServer, makes it throw HttpListenerException, which is
                    // caught below.
                    while (serverListener.IsListening)
                    {
                        var context = serverListener.GetContext();
                        var response = context.Response;
                        // The page's iframe onload calls this path. Breaking out of the loop lets
                        // the finally block stop the listener.
                        if (context.Request.Url.AbsolutePath == "/pdf-loaded")
                        {
                            pdfLoadedSuccessfully = true;
                            response.StatusCode = 200; // OK
                            response.Close();
                            break;
                        }
                        // Any later request, such as a favicon fetch or a reload, falls through to
                        // the 404 branch.
                        if (!tempFileOpened)
						{
							// HTML hiển thị PDF
							string htmlContent = $@"
                                        <html>
                                        <head>
                                            <title>{title}</title>
                                            <style>
                                                /* CSS để đảm bảo iframe hiển thị toàn màn hình */
                                                #pdfFrame {{
                                                    width: 100%;
                                                    height: 100vh;
                                                    border: none;
                                                }}
                                                /* Style cho nút download */
                                                #downloadLink {{
                                                    position: fixed;
                                                    top: 50px;
                                                    right: 30px;
                                                    padding: 10px 20px;
                                                    font-size: 16px;
                                                    background-color: #007bff;
                                                    color: white;
                                                    text-decoration: none;
                                                    border-radius: 5px;
                                                    z-index: 1000; /* Đảm bảo nút luôn hiển thị trên cùng */
                                                    display: block;
                                                    cursor: pointer;
                                                }}
                                                #downloadLink:hover {{
                                                    background-color: #0056b3;
                                                }}
                                            </style>
                                        </head>
                                        <body style='margin: 0; padding: 0;'>
                                            <iframe id='pdfFrame' src='data:application/pdf;base64,{base64String}'></iframe>
                                            <a id='downloadLink' href='data:application/pdf;base64,{base64String}' download='{title}.pdf'>Download PDF</a>
                                            <script>
                                                // Kiểm tra khi PDF đã tải xong
                                                const iframe = document.getElementById('pdfFrame');
                                                iframe.onload = function() {{
                                                    fetch('{url}pdf-loaded');
                                                }};
                                                iframe.onerror = function() {{
                                                    alert('PDF failed to load.');
                                                }};
                                            </script>
                                        </body>
                                        </html>";
							// The content length is set before writing, and disposing the output
							// stream completes the response.
							byte[] buffer = Encoding.UTF8.GetBytes(htmlContent);
							response.ContentLength64 = buffer.Length;
							using (Stream output = response.OutputStream)
							{
								output.Write(buffer, 0, buffer.Length);
							}

							tempFileOpened = true;
						}
						else
						{
							response.StatusCode = 404; // File not found
							response.Close();
						}
					}
				}
				catch (HttpListenerException)
				{
					// Đây là lỗi xảy ra khi listener bị dừng, có thể bỏ qua nếu là hành vi mong muốn
				}
				catch (Exception ex)
				{
					Console.WriteLine("Lỗi: " + ex.Message);
				}
				finally
				{
					// Checked so that a listener already stopped by StopServer is not stopped
					// again.
					if (serverListener.IsListening)
					{
						serverListener.Stop();
						serverListener.Close();
					}
				}
			})
			{ IsBackground = true }.Start();
			return true;
		}

		/// <summary>
		/// Stops the listener last stored by StartTemporaryWebServer. It does nothing when no
		/// server was started or the server has already stopped.
		/// </summary>
		public void StopServer()
		{
			if (listener != null && listener.IsListening)
			{
				listener.Stop();
				listener.Close();
			}
		}

		/// <summary>
		/// With UseShellExecute the operating system opens the URL in the default browser. A
		/// failure is logged and null is returned, while the server keeps listening.
		/// </summary>
		private Process OpenBrowser(string url)
		{
			try
			{
				return Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Console.WriteLine("Không thể mở trình duyệt: " + ex.Message);
				return null;
			}
		}
	}
}
