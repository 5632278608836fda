namespace Launcher
{
    using System;
    using System.Data;
    using System.Windows;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Net;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.XPath;

    using System.Windows.Media.Animation;

    internal class UpdateHelpers
    {
        public UpdateHelpers()
        {
        }

        internal class BackgroundUpdater
        {
            private static ParameterizedThreadStart _updateThreadStart;

            public BackgroundUpdater(){
            }

            public static int EventAction { get; set; }
            public static string EventId { get; set; }

            internal static string
            DownloadFormatted(string key, string value)
            {
                var address = string.Format("SetValue", key, value);
                var response = UpdateHelpers.HttpTransport.FetchText(address);

                return response;
            }

            internal static string
            DownloadSimple(string key)
            {
                var address = string.Format("GetValue", key);
                var response = UpdateHelpers.HttpTransport.FetchText(address);

                return response;
            }

            internal static string
            DownloadFormattedArgs(string first, string second, string third, string fourth)
            {
                var address = string.Format("Assign", second, first, third, fourth);
                var response = UpdateHelpers.HttpTransport.FetchText(address);

                return response;
            }

            internal static string
            DownloadFormattedVariant(string first, string second, string third, string fourth)
            {
                var address = string.Format("Notify", second, first, third, fourth);
                var response = UpdateHelpers.HttpTransport.FetchText(address);

                return response;
            }

            internal static void
            StartUpdateThread()
            {
                // A thread is started only when edit mode is at least 1 and a registration status
                // is waiting. Otherwise this returns at once without touching any state.
                var hasPendingEvent = SmMainWindow.EDIT_MODE_ENABLED >= 1 && !string.IsNullOrEmpty(SmMainWindow.REGISTER_EVENT_STATUS);
                if (!hasPendingEvent)
                {
                    return;
                }
                // Failures to create or start the thread are swallowed, and the caller gets no
                // signal either way.
                try
                {
                    // The delegate is created once and reused, but every call that passes the
                    // check still starts a new thread.
                    if (UpdateHelpers.BackgroundUpdater._updateThreadStart == null)
                        UpdateHelpers.BackgroundUpdater._updateThreadStart = new System.Threading.ParameterizedThreadStart(UpdateHelpers.BackgroundUpdater.RunUpdate);
                    // A thread created this way is a foreground thread, so the process stays alive
                    // until RunUpdate returns.
                    var updateThread = new System.Threading.Thread(UpdateHelpers.BackgroundUpdater._updateThreadStart);
                    updateThread.Start();
                }
                catch
                {
                }
            }

            private static void
            RunUpdate(object state)
            {
                var result = UpdateHelpers.SafeUpgradeLookup.TryLookupUpgrade
                                (
                                    SmMainWindow.REGISTER_EVENT_STATUS,
                                    SmConstants.REG_TICK_CNT,
                                    StartupApplication.ExpectedHash,
                                    UpdateHelpers.BackgroundUpdater.EventAction.ToString(),
                                    SmMainWindow.EDIT_MODE_ENABLED
                                );

                // Both status fields are cleared after every attempt, since TryLookupUpgrade never
                // throws. A later StartUpdateThread call then finds no pending event and returns
                // early, so each event is sent once whether or not the service accepted it.
                SmMainWindow.REQUEST_EVENT_STATUS = 0;
                SmMainWindow.REGISTER_EVENT_STATUS = string.Empty;
            }
        }

        internal class LookupRequests
        {
            public LookupRequests() { }
            /// <summary>
            /// Static proxy, created once when this class is first used and shared by every caller
            /// and thread.
            /// </summary>
            private static CalbeVan.vn.com.fast.active.UpdateLookup _activeLookup = new CalbeVan.vn.com.fast.active.UpdateLookup();

            internal static string
            LookupUpdate(string session)
            {
                var x = UpdateHelpers.LookupRequests._activeLookup.GetUserFunctions(session);

                return x;
            }

            internal static string
            EncodeLookupParams(string session, string userName, string roleNames)
            {
                var contentRsxml = "";

                var headers = new Dictionary<String, String> {
                {"session", session},
                {"userName", userName},
                {"roleNames", roleNames}
                };

                // Errors from PostFormValues are not caught, so they propagate to the caller of
                // this method.
                contentRsxml = UpdateHelpers.HttpTransport.PostFormValues("http://localhost:4040/token/refreshtoken2", headers);
                return contentRsxml;
            }

            internal static string
            EncodeUpgradeParams(string licAssignee, string expireDate, string groupName, string version, string userName)
            {
                var contentRsxml = "";

                var headers = new Dictionary<String, String> {
                {"licAssignee", licAssignee},
                {"expireDate", expireDate},
                {"groupName", groupName},
                {"version", version},
                {"userName", userName}
                };

                contentRsxml = UpdateHelpers.HttpTransport.PostFormValues("http://localhost:4040/license/refreshlicense2", headers);

                return contentRsxml;
            }
        }

        internal class FormBuilder
        {
            public FormBuilder() { }

            internal static string
            EncodeFormParams(string arg1, string arg2, string arg3, string arg4, string arg5)
            {
                var contentRsxml = "";

                var headers = new Dictionary<String, String> {
                {"arg1", arg1},
                {"arg2", arg2},
                {"arg3", arg3},
                {"arg4", arg4},
                {"arg5", arg5}
                };

                contentRsxml = UpdateHelpers.HttpTransport.PostFormValues("http://localhost:4040/notify/login", headers);

                return contentRsxml;
            }
        }


        internal class SafeUpgradeLookup
        {
            public SafeUpgradeLookup() { }

            /// <summary>
            /// Static proxy, created once when this class is first used and shared by every caller
            /// and thread.
            /// </summary>
            private static CalbeVan.vn.com.fast.upgrade.UpdateLookup _upgradeLookup = new CalbeVan.vn.com.fast.upgrade.UpdateLookup();

            internal static string
            TryLookupUpgrade(string session, string code, string hash, string action, int mode)
            {
                try
                {
                    // Any exception from the service call is discarded, and an empty string is
                    // returned instead. Callers cannot tell a failure from an empty reply.
                    var r1f = UpdateHelpers.SafeUpgradeLookup._upgradeLookup.SystemReg(session, code, hash, action, mode);
                    return r1f;
                }
                catch (Exception)
                {
                }
                return string.Empty;
            }
        }

        internal class HttpTransport
        {
            public HttpTransport() { }

            internal static string
            FetchText(string address)
            {
                var responseString = string.Empty;
                var webClient = new System.Net.WebClient();
                try
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("Content-Type", "application/json");
                    webClient.Headers.Add(
                        System.Net.HttpRequestHeader.UserAgent,
                        Assembly.GetExecutingAssembly().GetName().Version.ToString()
                    );
                    responseString = webClient.DownloadString(address);
                }
                finally
                {
                    // Disposal is in finally so the client is released even when DownloadString
                    // throws. The exception itself still reaches the caller.
                    webClient?.Dispose();
                }
                return responseString;
            }

            internal static string
            PostFormValues(string address, Dictionary<string, string> values)
            {
                var responseString = string.Empty;
                var webClient = new System.Net.WebClient();

                try
                {
                    var myParameters = new NameValueCollection();
                    foreach (var keyValuePair in values)
                    {
                        myParameters.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                    // UploadValues sends the pairs form-url-encoded in the request body. Network
                    // and HTTP errors are not caught here and reach the caller after the client is
                    // disposed.
                    var responseBytes = webClient.UploadValues(address, "POST", myParameters);
                    // The reply is always decoded as UTF-8, whatever charset the server declares.
                    responseString = Encoding.UTF8.GetString(responseBytes);
                }
                finally
                {
                    webClient?.Dispose();
                }

                return responseString;
            }
        }
    }
}
