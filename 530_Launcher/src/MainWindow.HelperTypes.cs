/*
 * Nested helper types for MainWindow. PageRouter.Navigate branches on a page name and mode: one
 * page name reloads the command list and keeps its selection, another applies connection settings
 * taken from a stored setting, and any other name opens (mode 1) or closes (mode 2) a PageView
 * kept in the shared cache by name. ProcessChecker2 decides whether a running process counts as
 * one of the application's own. The other classes hold state for predicates or a timer callback,
 * so their fields must be set before the method is called.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using Sm;
using Command = SmDefine.Command;
namespace Launcher
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        private partial class PageRouter
        {
            /// <summary>
            /// Modes other than 1 and 2 do nothing for an ordinary page, and the first named page
            /// acts only on mode 1.
            /// </summary>
            public static void Navigate(string pageName, int mode)
            {
                if (pageName == StringResources.Get(12942))
                {
                    switch (mode)
                    {
                        case 1:
                            {
                                if (Application.Current == null) return;
                                var mainWindow = (MainWindow)Application.Current.MainWindow;
                                if (mainWindow == null) return;
                                // The index is read before LoadCommands rebuilds the list, so that
                                // it can be restored afterwards.
                                int selectedIndex = mainWindow.CommandList.SelectedIndex;
                                StartupBase.SysObj.UpdateCommand(StartupBase.M_LAN);
                                mainWindow.LoadCommands();

                                // The old selection is restored only if it is still in range: with
                                // index 5 saved and 3 items after the reload, nothing is selected.
                                if (selectedIndex >= 0 && selectedIndex < mainWindow.CommandList.Items.Count)
                                {
                                    mainWindow.CommandList.SelectedIndex = selectedIndex;
                                }
                                return;
                            }
                        default:
                            break;
                    }
                }
                else if (pageName == StringResources.Get(12949))
                {
                    string connectionValue = Properties.Settings.Default[StringResources.Get(12962)].ToString();
                    // The stored setting goes through DataCipher.Decrypt before it is used as the
                    // third connection argument.
                    connectionValue = DataCipher.Decrypt(connectionValue);
                    // Assumes the connection string splits into at least two parts, because
                    // indexes 0 and 1 are read.
                    var connectionParts = DatabaseSetup.SplitConnectionParts(StartupApplication.ConnectionString);
                    DatabaseSetup.ApplyConnectionSettings(connectionParts[0], connectionParts[1], connectionValue);

                    // The setting is set to an empty string once it has been applied. Nothing here
                    // calls Save, so only the in-memory value changes.
                    Properties.Settings.Default[StringResources.Get(12962)] = "";
                }
                else
                {
                    PageView page = null;
                    switch (mode)
                    {
                        case 1:
                            page = new PageView(100d);
                            page.Title = pageName;
                            page.Topmost = true;
                            page.ShowPage();
                            // The new page is handed to AddOrReplace under its own name, which is
                            // the key that mode 2 later looks up.
                            AddOrReplace(pageName, page);
                            break;
                        case 2:
                            var entry = cache.FirstOrDefault(item => item.Key == pageName);
                            // When no entry matches, FirstOrDefault returns a default pair whose
                            // Key differs from the name, so nothing is closed.
                            if (entry.Key != pageName) return;
                            page = entry.Value;
                            page.Close();
                            cache.Remove(pageName);
                            break;
                    }
                }
            }

            public static void ShowFirstPage()
            {
                Navigate(StartupBase.Menu_Id, 1);
            }

            public static void ShowSecondPage()
            {
                Navigate(StartupBase.Menu_Id, 2);
            }

            /// <summary>
            /// Each page is closed on its own, and failures are ignored, so one page that throws
            /// does not stop the rest from closing.
            /// </summary>
            public static void ClosePages()
            {
                foreach (var i in cache)
                {
                    try
                    {
                        var page = i.Value;
                        page.Close();
                    }
                    catch (Exception) { }
                }
                // The cache is cleared after the loop, not inside it, because removing entries
                // while enumerating would throw.
                cache.Clear();
            }

            private sealed class KeyMatcher
            {
                public string pageName;

                public bool MatchesPageName(KeyValuePair<string, PageView> entry) => entry.Key == pageName;
            }
        }

        private sealed class ProcessChecker2
        {
            public string[] processNames;

            /// <summary>
            /// Returns true at once for an id listed in SysClient. Otherwise the executable must
            /// sit under ApplicationFolder, and its file name must neither end with the excluded
            /// suffix nor start with any name in processNames.
            /// </summary>
            public bool IsTargetProcess(Process process)
            {
                try
                {
                    if (StartupBase.SysObj.SysClient.Any(id => id == process.Id)) return true;

                    string processName = process.MainModule.FileName;
                    if (!processName.StartsWith(StartupApplication.ApplicationFolder)) return false;
                    processName = Path.GetFileName(processName);
                    if (processName.EndsWith(StringResources.Get(23807))) return false;

                    if (processNames.Any(name => processName.StartsWith(name))) return false;

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private sealed class CommandFilter
        {
            public HotSpotEventArgs commandSource;

            public bool IsAllowedCommand(Command command) => command.menu_id0.Trim() == commandSource.HotSpot.Item.Command.menu_id;
        }

        private sealed class CommandFilter2
        {
            public string commandName;

            public bool MatchesCommand(Command command) => command.menu_id0.Trim() == commandName;
        }

        private sealed class GroupFilter
        {
            public string expectedText;

            public bool Matches(string text) => text == expectedText;
        }

        private sealed class KeyMatcher
        {
            public string expectedKey;

            public bool MatchesKey(string key) => key == expectedKey;
        }

        private sealed class CodeFilter
        {
            public string columnName;

            /// <summary>
            /// Only the row value is trimmed. columnName is compared exactly as given.
            /// </summary>
            public bool MatchesRowKey(DataRow row) => row[StringResources.Get(12794)].ToString().Trim() == columnName;
        }

        private sealed class LoadContext
        {
            public string arguments;
            public MainWindow owner;
            public string sourcePath;
            public string targetPath;
        }

        private sealed class RetryState
        {
            public LoadContext state;
            public DispatcherTimer timer;

            /// <summary>
            /// cutoffDate is set before the launch. Stopping the timer after the launch makes a
            /// single tick run the work once.
            /// </summary>
            public void OnTick(object sender, EventArgs e)
            {
                state.owner.cutoffDate = DateTime.Now;
                StartupApplication.LaunchProcessesFromList(state.sourcePath, state.targetPath, state.arguments);
                timer.Stop();
            }
        }

        private sealed class CommandValidator
        {
            public HotSpotEventArgs commandSource;

            public bool IsValid(Command command) => command.menu_id0.Trim() == commandSource.HotSpot.Item.Command.menu_id;
        }

        private sealed class RowMatcher
        {
            public string expectedName;

            public bool MatchesRowName(DataRow row) => row[StringResources.Get(10185)].ToString().Trim() == expectedName;
        }

        private sealed class DataRowFilter
        {
            public DataRow row;

            /// <summary>
            /// Compares two different columns: a key column of the other row against a second
            /// column of the stored row, both trimmed.
            /// </summary>
            public bool IsSameKey(DataRow other) => other[StringResources.Get(1861)].ToString().Trim() == row[StringResources.Get(12401)].ToString().Trim();
        }

        private sealed class ColumnValueFilter
        {
            public string columnA;
            public string expectedValue;
            public string[] columns;

            /// <summary>
            /// Row values are trimmed and upper-cased but expectedValue is not, so it must already
            /// be upper case: "ABC" matches " abc ", while "abc" never does.
            /// </summary>
            public bool HasMatchingColumn(DataRow row)
            {
                return columns.Any(column => row[column].ToString().Trim().ToUpper().Equals(expectedValue));
            }

            /// <summary>
            /// Like HasMatchingColumn, but a substring is enough: "AB" matches a cell holding
            /// "xab1".
            /// </summary>
            public bool HasMatchingValue(DataRow row)
            {
                return columns.Any(column => row[column].ToString().Trim().ToUpper().Contains(expectedValue));
            }
        }

        private sealed partial class ColumnFilterState
        {
            public ColumnValueFilter Target;
            public string ExpectedValue;
        }
    }
}
