/*
 * Filters sequences of SmDefine.Command by key-based predicates. It returns the matching commands,
 * copies of them, an indexed ColorItemCollection, or a two-level grouping. Each public method
 * stores its key in a small private context object, and that object's method becomes the
 * Enumerable.Where predicate. Copies are made by CopyCommandState, which moves seventeen values
 * from a source command onto a target. ArrangeCommands builds groups from one predicate, adds a
 * child entry per selected member, and then calls AttachChildren to append further copies to each
 * group.
 */
namespace App {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SmDefine;
    using JalroTra;
    using SmErrorLib;
    
    public class CommandGrouper {
        public CommandGrouper() {
        }
        
        /// <summary>
        /// Returns copies rather than the source objects. Each command that passes HasPrefix is
        /// written by CopyCommandState into the Command from ThreadGuard.Invoke, and that copy goes
        /// into the list from InstanceHolder1052. An empty input yields that list with nothing
        /// added.
        /// </summary>
        public static System.Collections.Generic.List<SmDefine.Command> SelectByPrefix(string key, System.Collections.Generic.IEnumerable<SmDefine.Command> commands) {
            PrefixFilterContext filter = new PrefixFilterContext();
            filter.Key = key;
            System.Collections.Generic.List<SmDefine.Command> result = InstanceHolder1052.Invoke();
            System.Collections.Generic.IEnumerator<SmDefine.Command> enumerator = PivotHolder.Call(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(filter.HasPrefix)));
            try {
                while (InletSignal.Call(enumerator)) {
                    SmDefine.Command source = InstanceHolder061.Call(enumerator);
                    SmDefine.Command copy = ThreadGuard.Invoke();
                    CopyCommandState(source, copy);
                    AddressBook.Call(result, copy);
                }
            }
            finally {
                // The enumerator is handed to SingletonHolder03 in finally, so this runs whether
                // or not the loop throws; the null check covers PivotHolder returning no
                // enumerator.
                if (enumerator != null) {
                    SingletonHolder03.Call(enumerator);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Unlike SelectByPrefix, this returns the matching source instances without copying them.
        /// ToList evaluates the filter immediately while filter.Key still holds key.
        /// </summary>
        public static System.Collections.Generic.List<SmDefine.Command> SelectMatchingCode(string key, System.Collections.Generic.IEnumerable<SmDefine.Command> commands) {
            CodeFilterContext filter = new CodeFilterContext();
            filter.Key = key;
            System.Collections.Generic.List<SmDefine.Command> result = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(filter.HasCode)));
            return result;
        }
        
        /// <summary>
        /// Also returns uncopied source instances. HasExactName compares the SingletonHolder057
        /// forms of the command's ServiceProxy134 value and of key through ServiceProxy141.
        /// </summary>
        public static System.Collections.Generic.List<SmDefine.Command> SelectByExactName(string key, System.Collections.Generic.IEnumerable<SmDefine.Command> commands) {
            NameMatchContext filter = new NameMatchContext();
            filter.Key = key;
            System.Collections.Generic.List<SmDefine.Command> result = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(filter.HasExactName)));
            return result;
        }
        
        /// <summary>
        /// Builds one ColorItem for each command that passes MatchesPrefixNotExcluded, numbered by
        /// a running zero-based index.
        /// </summary>
        public static ColorItemCollection BuildIndexedEntries(string key, System.Collections.Generic.IEnumerable<SmDefine.Command> commands) {
            ExcludeFilterContext filter = new ExcludeFilterContext();
            filter.Key = key;
            ColorItemCollection entries = new ColorItemCollection();
            // The index starts at -1 and is incremented before use. With three matches, the items
            // get Ids 0, 1 and 2, and each Id is also passed to ServiceProxy027 with its item.
            int index = -1;
            try {
                System.Collections.Generic.IEnumerator<SmDefine.Command> enumerator = PivotHolder.Call(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(filter.MatchesPrefixNotExcluded)));
                try {
                    while (InletSignal.Call(enumerator)) {
                        SmDefine.Command source = InstanceHolder061.Call(enumerator);
                        SmDefine.Command copy = ThreadGuard.Invoke();
                        CopyCommandState(source, copy);
                        ColorItem item = new ColorItem();
                        index = (index + 1);
                        item.Id = index;
                        CopyCommandState(source, item.Command);
                        // Color.Empty is the fallback. If any step of the conversion below throws,
                        // the exception is discarded and the item is built from Empty instead of
                        // ending the whole collection.
                        System.Drawing.Color color = System.Drawing.Color.Empty;
                        try {
                            color = WarehouseMap.Invoke(HubRelay.Invoke(ServiceProxy072.Call(source).ToString()));
                        }
                        catch (System.Exception) {
                        }
                        // Four values are read from color, each passed by reference to its helper,
                        // and InstanceHolder009 combines them into item.Color.
                        item.Color = InstanceHolder009.Invoke(InstanceHolder151.Invoke(ref color), SurveyForm.Invoke(ref color), DriftRelay.Invoke(ref color), BeaconCarrier.Invoke(ref color));
                        item.Name = InstanceHolder1302.Call(InstanceHolder028.Call(source));
                        // Description receives the same expression as Name.
                        item.Description = InstanceHolder1302.Call(InstanceHolder028.Call(source));
                        ServiceProxy027.Call(entries, index, item);
                    }
                }
                finally {
                    if (enumerator != null) {
                        SingletonHolder03.Call(enumerator);
                    }
                }
            }
            catch (System.Exception ex) {
                // Any failure outside the color conversion goes to SingletonHolder002. The method
                // still returns entries, holding the items added before the failure.
                SingletonHolder002.Invoke(ex);
            }
            return entries;
        }
        
        /// <summary>
        /// Instance method, unlike the filters above. It enumerates commands several times: the
        /// count, the ordered groups, and a fresh Where for the members and children of each group.
        /// The sequence should therefore yield the same items on every pass.
        /// </summary>
        public System.Collections.Generic.List<SmDefine.Command> ArrangeCommands(string key, System.Collections.Generic.IEnumerable<SmDefine.Command> commands) {
            NameFilterContext nameFilter = new NameFilterContext();
            nameFilter.Key = key;
            System.Collections.Generic.List<SmDefine.Command> result = InstanceHolder1052.Invoke();
            try {
                System.Collections.Generic.List<SmDefine.Command> allCommands = System.Linq.Enumerable.ToList(commands);
                // Nothing is built unless at least one command passes MatchesName; with no match,
                // the empty result list is returned.
                if ((System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(nameFilter.MatchesName))) > 0)) {
                    // MatchesAlternateName has the same body as MatchesName, so the groups
                    // enumerated are the same commands the count found.
                    System.Collections.Generic.IEnumerable<SmDefine.Command> matching = System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(nameFilter.MatchesAlternateName));
                    // Groups are ordered by GetSortOrder. With the default comparer for decimal?,
                    // commands whose value is null come before all commands that have one.
                    System.Collections.Generic.IEnumerator<SmDefine.Command> enumerator = PivotHolder.Call(System.Linq.Enumerable.OrderBy<SmDefine.Command, System.Nullable<decimal>>(matching, GetSortOrder));
                    try {
                        // One SelectionState is reused for every group. Its Target is overwritten
                        // each iteration, and MatchesSelection reads it at call time.
                        SelectionState selection = new SelectionState();
                        selection.NameFilter = nameFilter;
                        while (InletSignal.Call(enumerator)) {
                            selection.Target = InstanceHolder061.Call(enumerator);
                            SmDefine.Command group = ThreadGuard.Invoke();
                            CopyCommandState(selection.Target, group);
                            SingletonHolder105.Call(group, InstanceHolder1052.Invoke());
                            // ToList is required here. The predicate reads selection.Target, which
                            // the next iteration overwrites, so a deferred query would see a later
                            // group.
                            System.Collections.Generic.List<SmDefine.Command> members = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(selection.MatchesSelection)));
                            System.Collections.Generic.List<SmDefine.Command>.Enumerator memberEnumerator = ServiceProxy148.Call(members);
                            try {
                                ChildLookupContext lookup = new ChildLookupContext();
                                lookup.Selection = selection;
                                lookup.NameFilter = nameFilter;
                                // The List enumerator is a struct, so it is passed by ref. Passing
                                // it by value would advance a copy and never move this local.
                                while (SingletonHolder38.Invoke(ref memberEnumerator)) {
                                    lookup.Parent = FathomTether.Invoke(ref memberEnumerator);
                                    SmDefine.Command child = ThreadGuard.Invoke();
                                    // The child from ThreadGuard.Invoke gets only one value here.
                                    // It is SingletonHolder008 of the parent when M_LAN compares
                                    // true against string-table entry 992 through ServiceProxy141,
                                    // otherwise InstanceHolder030 of the parent.
                                    SingletonHolder040.Call(child, ServiceProxy141.Invoke(JalroTra.StartupBase.M_LAN, StringTable.ReadString(992)) ? SingletonHolder008.Call(lookup.Parent) : InstanceHolder030.Call(lookup.Parent));
                                    AddressBook.Call(SingletonHolder037.Call(group), child);
                                    // Children are the commands whose ServiceProxy134 value
                                    // matches the member's SingletonHolder136 value.
                                    // AttachChildren appends their copies to the group's
                                    // SingletonHolder037 list, the same list that received child,
                                    // not nested under child.
                                    System.Collections.Generic.List<SmDefine.Command> children = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(commands, new System.Func<SmDefine.Command, bool>(lookup.IsChildOf)));
                                    this.AttachChildren(children, group);
                                }
                            }
                            finally {
                                memberEnumerator.Dispose();
                            }
                            // The group is added to the result only after every member's child
                            // entry and copied children are attached.
                            AddressBook.Call(result, group);
                        }
                    }
                    finally {
                        if (enumerator != null) {
                            SingletonHolder03.Call(enumerator);
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                // Same handling as in BuildIndexedEntries: the exception goes to
                // SingletonHolder002 and the groups completed so far are returned.
                SingletonHolder002.Invoke(ex);
            }
            return result;
        }
        
        /// <summary>
        /// Appends a copy of every command in commands to SingletonHolder037 of parent, in list
        /// order; the originals themselves are not added. An empty list leaves parent unchanged.
        /// </summary>
        public void AttachChildren(System.Collections.Generic.List<SmDefine.Command> commands, SmDefine.Command parent) {
            System.Collections.Generic.List<SmDefine.Command>.Enumerator enumerator = ServiceProxy148.Call(commands);
            try {
                while (SingletonHolder38.Invoke(ref enumerator)) {
                    SmDefine.Command source = FathomTether.Invoke(ref enumerator);
                    SmDefine.Command copy = ThreadGuard.Invoke();
                    CopyCommandState(source, copy);
                    AddressBook.Call(SingletonHolder037.Call(parent), copy);
                }
            }
            finally {
                enumerator.Dispose();
            }
        }
        
        /// <summary>
        /// Transfers seventeen values one at a time, each read from source through one accessor and
        /// written to target through its paired call. The target is not replaced, so callers must
        /// supply the object to fill.
        /// </summary>
        public static void CopyCommandState(SmDefine.Command source, SmDefine.Command target) {
            InstanceHolder0862.Call(target, SingletonHolder136.Call(source));
            InstanceHolder0522.Call(target, ServiceProxy134.Call(source));
            SingletonHolder040.Call(target, InstanceHolder028.Call(source));
            InstanceHolder060.Call(target, JunctionTether.Call(source));
            ServiceProxy152.Call(target, SingletonHolder008.Call(source));
            InstanceHolder0302.Call(target, InstanceHolder030.Call(source));
            ServiceProxy142.Call(target, SingletonHolder29.Call(source));
            SingletonHolder131.Call(target, JunctionVault.Call(source));
            SingletonHolder092.Call(target, InstanceHolder0922.Call(source));
            SingletonHolder064.Call(target, BillingLedger.Call(source));
            SingletonHolder085.Call(target, ImageLoader.Call(source));
            SingletonHolder109.Call(target, BeaconTether.Call(source));
            InstanceHolder110.Call(target, InstanceHolder1172.Call(source));
            InstanceHolder098.Call(target, SingletonHolder089.Call(source));
            InstanceHolder149.Call(target, SingletonHolder083.Call(source));
            ServiceProxy137.Call(target, ServiceProxy072.Call(source));
            SingletonHolder062.Call(target, AnchorRelay.Call(source));
        }

        /// <summary>
        /// Supplies the OrderBy key for ArrangeCommands; CopyCommandState copies the same
        /// AnchorRelay value.
        /// </summary>
        private static System.Nullable<decimal> GetSortOrder(SmDefine.Command command) {
            return AnchorRelay.Call(command);
        }

        /// <summary>
        /// Holds the key for ArrangeCommands. Both predicates compare the SingletonHolder057 forms
        /// of the command's ServiceProxy134 value and of Key.
        /// </summary>
        private sealed class NameFilterContext {
            public string Key;
            public NameFilterContext() {
            }
            public bool MatchesName(SmDefine.Command command) =>
                ServiceProxy141.Invoke(SingletonHolder057.Call(ServiceProxy134.Call(command)), SingletonHolder057.Call(this.Key));

            public bool MatchesAlternateName(SmDefine.Command command) =>
                ServiceProxy141.Invoke(SingletonHolder057.Call(ServiceProxy134.Call(command)), SingletonHolder057.Call(this.Key));
        }

        /// <summary>
        /// MatchesSelection requires two tests. First, the DriftPortal(…, 0, 2) slice of the
        /// command's SingletonHolder136 value must compare true with the same slice of Target's
        /// value. Second, the command's JunctionVault value must compare true against string-table
        /// entry 3430.
        /// </summary>
        private sealed class SelectionState {
            public CommandGrouper.NameFilterContext NameFilter;
            public SmDefine.Command Target;
            public SelectionState() {
            }
            public bool MatchesSelection(SmDefine.Command command) =>
                ServiceProxy141.Invoke(DriftPortal.Call(SingletonHolder136.Call(command), 0, 2), DriftPortal.Call(SingletonHolder136.Call(this.Target), 0, 2))
                && ServiceProxy141.Invoke(JunctionVault.Call(command), StringTable.ReadString(3430));
        }

        /// <summary>
        /// IsChildOf links commands to Parent by comparing the command's ServiceProxy134 value with
        /// Parent's SingletonHolder136 value, so Parent must be set before the predicate runs.
        /// </summary>
        private sealed class ChildLookupContext {
            public CommandGrouper.SelectionState Selection;
            public CommandGrouper.NameFilterContext NameFilter;
            public SmDefine.Command Parent;
            public ChildLookupContext()
            {
            }
            public bool IsChildOf(SmDefine.Command command) 
                => ServiceProxy141.Invoke(ServiceProxy134.Call(command),
                        SingletonHolder136.Call(this.Parent));
        }

        /// <summary>
        /// Uses the same slice test as SelectionState, but against Key. It also checks the
        /// command's SingletonHolder29 value, through SingletonHolder057, against string-table
        /// entry 4258.
        /// </summary>
        private sealed class PrefixFilterContext {
            public string Key;
            public PrefixFilterContext() {
            }
            public bool HasPrefix(SmDefine.Command command) =>
                ServiceProxy141.Invoke(DriftPortal.Call(SingletonHolder136.Call(command), 0, 2), DriftPortal.Call(this.Key, 0, 2))
                && ServiceProxy141.Invoke(SingletonHolder057.Call(SingletonHolder29.Call(command)), StringTable.ReadString(4258));
        }

        /// <summary>
        /// Identical to PrefixFilterContext except that the second check uses string-table entry
        /// 4253.
        /// </summary>
        private sealed class CodeFilterContext {
            public string Key;
            public CodeFilterContext() {
            }
            public bool HasCode(SmDefine.Command command) =>
                ServiceProxy141.Invoke(DriftPortal.Call(SingletonHolder136.Call(command), 0, 2), DriftPortal.Call(this.Key, 0, 2))
                && ServiceProxy141.Invoke(SingletonHolder057.Call(SingletonHolder29.Call(command)), StringTable.ReadString(4253));
        }

        /// <summary>
        /// Matches the same way as NameFilterContext.MatchesName.
        /// </summary>
        private sealed class NameMatchContext {
            public string Key;
            public NameMatchContext() {
            }
            public bool HasExactName(SmDefine.Command command) =>
                ServiceProxy141.Invoke(SingletonHolder057.Call(ServiceProxy134.Call(command)), SingletonHolder057.Call(this.Key));
        }

        /// <summary>
        /// Keeps the slice test of PrefixFilterContext but replaces its second check with a
        /// negation: a command is dropped when InstanceHolder087 returns true for its
        /// SingletonHolder083 value.
        /// </summary>
        private sealed class ExcludeFilterContext {
            public string Key;
            public ExcludeFilterContext() {
            }
            public bool MatchesPrefixNotExcluded(SmDefine.Command command) =>
                ServiceProxy141.Invoke(DriftPortal.Call(SingletonHolder136.Call(command), 0, 2), DriftPortal.Call(this.Key, 0, 2))
                && !InstanceHolder087.Invoke(SingletonHolder083.Call(command));
        }
    }
}
