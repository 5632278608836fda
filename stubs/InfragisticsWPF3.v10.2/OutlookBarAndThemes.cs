// Stand-in for the Infragistics WPF 10.2 core assembly, written for this project because the library is not available here.
// Outlook-style group bar and the theme resource-set entry point.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.OutlookBar.Events;

namespace Infragistics.Windows.OutlookBar
{
    public class OutlookBarGroup : HeaderedContentControl
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string), typeof(OutlookBarGroup), new FrameworkPropertyMetadata(null));

        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }
    }

    public class GroupsCollection : ObservableCollection<OutlookBarGroup>
    {
        // The first group with the given Key, or null.
        public OutlookBarGroup this[string key]
        {
            get
            {
                foreach (OutlookBarGroup g in this) if (g != null && g.Key == key) return g;
                return null;
            }
        }
    }

    // Holds a list of groups, either added to Groups or generated from GroupsSource (one group per item, with the
    // item as DataContext and Header), and one selected group.
    public class XamOutlookBar : Control
    {
        private readonly GroupsCollection groups = new GroupsCollection();

        public static readonly DependencyProperty GroupsSourceProperty =
            DependencyProperty.Register("GroupsSource", typeof(IEnumerable), typeof(XamOutlookBar),
                new FrameworkPropertyMetadata(null, OnGroupsSourceChanged));

        public static readonly DependencyProperty SelectedGroupProperty =
            DependencyProperty.Register("SelectedGroup", typeof(OutlookBarGroup), typeof(XamOutlookBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedGroupChanged));

        public static readonly RoutedEvent SelectedGroupChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedGroupChanged", RoutingStrategy.Bubble,
                typeof(EventHandler<SelectedGroupChangedEventArgs>), typeof(XamOutlookBar));

        public GroupsCollection Groups { get { return groups; } }

        public IEnumerable GroupsSource
        {
            get { return (IEnumerable)GetValue(GroupsSourceProperty); }
            set { SetValue(GroupsSourceProperty, value); }
        }

        public OutlookBarGroup SelectedGroup
        {
            get { return (OutlookBarGroup)GetValue(SelectedGroupProperty); }
            set { SetValue(SelectedGroupProperty, value); }
        }

        public event EventHandler<SelectedGroupChangedEventArgs> SelectedGroupChanged
        {
            add { AddHandler(SelectedGroupChangedEvent, value); }
            remove { RemoveHandler(SelectedGroupChangedEvent, value); }
        }

        private static void OnGroupsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamOutlookBar bar = (XamOutlookBar)d;
            INotifyCollectionChanged oldList = e.OldValue as INotifyCollectionChanged;
            if (oldList != null) oldList.CollectionChanged -= bar.OnSourceCollectionChanged;
            INotifyCollectionChanged newList = e.NewValue as INotifyCollectionChanged;
            if (newList != null) newList.CollectionChanged += bar.OnSourceCollectionChanged;
            bar.RebuildGroups();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { RebuildGroups(); }

        private void RebuildGroups()
        {
            groups.Clear();
            if (GroupsSource != null)
            {
                foreach (object item in GroupsSource)
                {
                    OutlookBarGroup g = item as OutlookBarGroup;
                    if (g == null)
                    {
                        g = new OutlookBarGroup();
                        g.DataContext = item;
                        g.Header = item;
                    }
                    groups.Add(g);
                }
            }
            if (SelectedGroup != null && !groups.Contains(SelectedGroup))
                SelectedGroup = groups.Count > 0 ? groups[0] : null;
        }

        private static void OnSelectedGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamOutlookBar bar = (XamOutlookBar)d;
            bar.RaiseEvent(new SelectedGroupChangedEventArgs(SelectedGroupChangedEvent, bar,
                (OutlookBarGroup)e.OldValue, (OutlookBarGroup)e.NewValue));
        }
    }
}

namespace Infragistics.Windows.OutlookBar.Events
{
    public class SelectedGroupChangedEventArgs : RoutedEventArgs
    {
        public SelectedGroupChangedEventArgs(RoutedEvent routedEvent, object source, OutlookBarGroup previousSelectedGroup, OutlookBarGroup selectedGroup)
            : base(routedEvent, source)
        {
            PreviousSelectedGroup = previousSelectedGroup;
            SelectedGroup = selectedGroup;
        }

        public OutlookBarGroup PreviousSelectedGroup { get; private set; }
        public OutlookBarGroup SelectedGroup { get; private set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<SelectedGroupChangedEventArgs>)genericHandler)(genericTarget, this);
        }
    }
}

namespace Infragistics.Windows.Themes
{
    // Identifies a theme whose resources a resource set hands out.
    public abstract class ResourceSetLocator
    {
    }

    public static class DataPresenterOffice2k7Blue
    {
        public sealed class Locator : ResourceSetLocator
        {
        }
    }

    // Styles of one theme for the data presenter elements. The stand-in ships no theme resources, so each style
    // is an empty Style (no setters) for Control, which project styles for data presenter elements can use as BasedOn.
    public static class DataPresenterResourceSet<T> where T : ResourceSetLocator, new()
    {
        private static readonly Style dataRecordCellArea = new Style(typeof(Control));

        public static Style DataRecordCellArea { get { return dataRecordCellArea; } }
    }
}
