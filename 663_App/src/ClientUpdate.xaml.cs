/*
 * Holds the closure and predicate classes that MainWindow uses to search its tables and to track
 * progress windows, plus the static MenuActions helper that opens and closes one ProgressWindow
 * per page name. MenuActions keeps these windows in the shared entries collection, keyed by page
 * name: command 1 creates and registers a window, and command 2 finds it again by key and disposes
 * of it. Most other classes capture one value (a key, a row, a session) so that a single Matches
 * method can be passed as a predicate. CommandSession is the exception: its state is shared by the
 * contexts that point to it and is changed by them.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace App
{
    public partial class MainWindow : Window
    {
        private partial class MenuActions
        {
            /// <summary>
            /// Command 1 builds a ProgressWindow with 100d, runs two setup calls on it, starts it
            /// and registers it under pageName. Command 2 looks the window up again in entries and
            /// closes it out. Any other command value does nothing.
            /// </summary>
            public static void ApplyMenuCommand(string pageName, int command)
            {
                ProgressWindow cVar;
                KeyValuePair<string, ProgressWindow> dVar;
                // The scope captures pageName so that MatchesKey can serve as the predicate for
                // FirstOrDefault below.
                var scope = new KeyFilterScope();
                scope.pageName = pageName;
                switch (command)
                {
                    case 1:
                        cVar = new ProgressWindow(100d);
                        InstanceHolder130.Invoke(cVar, scope.pageName);
                        InstanceHolder120.Invoke(cVar, true);
                        cVar.StartProgress();
                        RegisterView(scope.pageName, cVar);
                        break;
                    case 2:
                        // When no entry matches, FirstOrDefault returns a default KeyValuePair
                        // whose Key and Value are both null. The check on the next line is what
                        // sees that null key, before any window is taken from the entry.
                        dVar = entries.FirstOrDefault(scope.MatchesKey);
                        // If this check holds, the method returns without touching the window or
                        // entries.
                        if (InstanceHolder024.Call(SingletonHolder077.Call(ref dVar), scope.pageName))
                            return;

                        cVar = InstanceHolder068.Call(ref dVar);
                        InstanceHolder1422.Invoke(cVar);
                        // Runs last, after the window call, using the same collection and page
                        // name that were used in the lookup.
                        WishList.Invoke(entries, scope.pageName);
                        break;
                }
            }
            /// <summary>
            /// OpenMenu must run before CloseMenu for the same StartupBase.Menu_Id, because command
            /// 2 can only find a window that command 1 registered.
            /// </summary>
            public static void OpenMenu()
            {
                // 로딩바 생성
                ApplyMenuCommand(StartupBase.Menu_Id, 1);
            }
            public static void CloseMenu()
            {
                // 로딩바 종료
                ApplyMenuCommand(StartupBase.Menu_Id, 2);
            }
            /// <summary>
            /// Each stored window goes through the same call that CloseMenu uses, and the
            /// collection itself is handed on only after the loop ends.
            /// </summary>
            public static void ClearEntries()
            {
                foreach (var cVar in entries)
                {
                    // A failing window is skipped silently, so one bad entry cannot stop the
                    // remaining windows or the final call on entries.
                    try
                    {
                        var dVar = cVar.Value;
                        InstanceHolder1422.Invoke(dVar);
                    }
                    catch (Exception)
                    {
                    }
                }
                InstanceHolder103.Invoke(entries);
            }
            private sealed class KeyMatcher
            {
                public string pageName;
                /// <summary>
                /// Its body matches KeyFilterScope.MatchesKey: the entry's key is compared with the
                /// captured pageName.
                /// </summary>
                public bool Matches(KeyValuePair<string, ProgressWindow> entry)
                {
                    return ServiceProxy141.Call(SingletonHolder077.Call(ref entry), pageName);
                }
            }

            private sealed class KeyFilterScope
            {
                public string pageName;
                public bool MatchesKey(KeyValuePair<string, ProgressWindow> entry)
                {
                    return ServiceProxy141.Call(SingletonHolder077.Call(ref entry), pageName);
                }
            }
        }

        private sealed class ProcessMatcher
        {
            public Process process;
            /// <summary>
            /// Compares the given id with the value derived from the captured process.
            /// </summary>
            public bool IsSameProcess(int processId)
            {
                return processId == WidgetHost.Invoke(process);
            }
        }

        private sealed class WorkState
        {
            public BackgroundWorker worker;
            public MainWindow owner;
            /// <summary>
            /// The update happens only when owner.recordCount is above zero. For example, two
            /// completions with a count of 5 raise userId from 0 to 30 and then to 60. With a count
            /// of zero or less, neither userId nor the worker is touched.
            /// </summary>
            public void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                if (owner.recordCount > 0)
                {
                    owner.userId += 30;
                    ServiceProxy143.Invoke(worker);
                }
            }
        }

        private sealed class HotSpotContext
        {
            public ColorSelectionEventArgs args;
            /// <summary>
            /// Compares a value derived from the command with one derived from the key of the
            /// captured event item. ClickState.Matches has the same body.
            /// </summary>
            public bool Matches(SmDefine.Command command)
            {
                return ServiceProxy141.Call(SingletonHolder057.Invoke(ServiceProxy134.Invoke(command)), SingletonHolder136.Invoke(args.Item.Key));
            }
        }

        private sealed class NameFilterContext
        {
            public string commandKey;
            public bool Matches(SmDefine.Command command)
            {
                return ServiceProxy141.Call(SingletonHolder057.Invoke(ServiceProxy134.Invoke(command)), commandKey);
            }
        }

        private sealed class CommandFilter
        {
            public string commandKey;
            public bool Matches(string name)
            {
                return ServiceProxy141.Call(name, commandKey);
            }
        }

        private sealed class NameMatcher
        {
            public string name;
            public bool Matches(string value)
            {
                return ServiceProxy141.Call(value, name);
            }
        }

        private sealed class MenuFilter
        {
            public string code;
            /// <summary>
            /// Reads the row's field under a column name taken from StringTable, then compares it
            /// with code.
            /// </summary>
            public bool Matches(DataRow row)
            {
                return ServiceProxy141.Call(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, StringTable.ReadString(9494)))), code);
            }
        }

        private sealed class RunCommandState
        {
            public MainWindow owner;
            public string command;
            public string argument;
        }

        private sealed class RetryTimer
        {
            public RunCommandState state;
            public DispatcherTimer timer;
            /// <summary>
            /// lastRefresh is set before RunCommand, so it is recorded even if the command throws.
            /// The timer call then runs only after RunCommand returns.
            /// </summary>
            public void OnTick(object sender, EventArgs e)
            {
                state.owner.lastRefresh = LinkChecker.Call();
                MainApplication.RunCommand(state.command, state.argument);
                InstanceHolder045.Invoke(timer);
            }
        }

        private sealed class DispatchClosure
        {
            public RunCommandState state;
            public DataRow[] rows;
            /// <summary>
            /// Reads only rows[0], so rows must hold at least one row or this throws
            /// IndexOutOfRangeException.
            /// </summary>
            public void Dispatch()
            {
                ServiceProxy066.Invoke(InstanceHolder0202.Invoke(state.owner.ActionRecorder));
                // StartupBase.M_LAN decides which second column goes into the formatted text. Both
                // branches use the same format entry and the same first column.
                if (ServiceProxy141.Call(StartupBase.M_LAN, StringTable.ReadString(992)))
                    InstanceHolder1102.Invoke(SingletonHolder001.Invoke(state.owner.ActionRecorder), SingletonHolder073.Call(StringTable.ReadString(17663), SingletonHolder143.Invoke(rows[0], StringTable.ReadString(4601)), SingletonHolder143.Invoke(rows[0], StringTable.ReadString(6986))));
                else
                    InstanceHolder1102.Invoke(SingletonHolder001.Invoke(state.owner.ActionRecorder), SingletonHolder073.Call(StringTable.ReadString(17663), SingletonHolder143.Invoke(rows[0], StringTable.ReadString(4601)), SingletonHolder143.Invoke(rows[0], StringTable.ReadString(6993))));
                // The label comes from the owning window's ResolveRowLabel for the same first row.
                ServiceProxy060.Invoke(MediaLibrary.Invoke(state.owner.ActionRecorder), state.owner.ResolveRowLabel(rows[0]));
            }
        }

        private sealed class ClickState
        {
            public ColorSelectionEventArgs args;
            public bool Matches(SmDefine.Command command)
            {
                return ServiceProxy141.Call(SingletonHolder057.Invoke(ServiceProxy134.Invoke(command)), SingletonHolder136.Invoke(args.Item.Key));
            }
        }

        private sealed class RowMatchContext
        {
            public string key;
            public bool Matches(DataRow row)
            {
                return ServiceProxy141.Call(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, StringTable.ReadString(6601)))), key);
            }
        }

        private sealed class ParentSearchContext
        {
            public DataRow Current;
            public bool Matches(DataRow row)
            {
                // Compares the row's own key column with a different column of Current. A row
                // therefore matches when its key equals the value Current holds in that other
                // column.
                return ServiceProxy141.Call(
                    SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, StringTable.ReadString(4601)))),
                    SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(Current, StringTable.ReadString(8150)))));
            }
        }

        /// <summary>
        /// Shared by CommandMatchContext and ChildRowContext. ResultPath is written by
        /// CommandMatchContext during a search and can be read afterwards.
        /// </summary>
        private sealed class CommandSession
        {
            public string ResultPath;
            public string BaseName;
            public string[] Segments;

            /// <summary>
            /// Checks each column named in Segments against BaseName. An empty Segments array
            /// yields false.
            /// </summary>
            public bool HasMatchingColumn(DataRow row)
            {
                return Segments.Any(column => InstanceHolder1352.Invoke(QuarrySignal.Invoke(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, column)))), BaseName));
            }

            /// <summary>
            /// The same as HasMatchingColumn, except that each column value goes through a
            /// different comparison call.
            /// </summary>
            public bool HasMatchingColumnAlt(DataRow row)
            {
                return Segments.Any(column => InstanceHolder1232.Invoke(QuarrySignal.Invoke(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, column)))), BaseName));
            }
        }

        private sealed class CommandMatchContext
        {
            public CommandSession Session;
            public string TargetName;
            /// <summary>
            /// Writes Session.ResultPath on every call, including for rows that do not match. After
            /// a first-match search, it therefore holds the value of the last row tested.
            /// StartupBase.M_LAN chooses which column is read.
            /// </summary>
            public bool Matches(DataRow row)
            {
                if (ServiceProxy141.Call(StartupBase.M_LAN, StringTable.ReadString(992)))
                    Session.ResultPath = QuarrySignal.Invoke(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, StringTable.ReadString(8102)))));
                else
                    Session.ResultPath = QuarrySignal.Invoke(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, StringTable.ReadString(8125)))));
                return ServiceProxy141.Call(Session.ResultPath, TargetName);
            }
        }

        private sealed class ChildRowContext
        {
            public CommandSession Session;
            public string ChildKey;
            public bool Matches(DataRow row)
            {
                // Reads the same column as RowMatchContext, but passes the value through
                // QuarrySignal before comparing it with ChildKey.
                return ServiceProxy141.Call(QuarrySignal.Invoke(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(row, StringTable.ReadString(6601))))), ChildKey);
            }
        }

        private sealed partial class StartupThreadState
        {
            public string commandKey;
        }
    }
}
