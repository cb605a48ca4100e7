// Stand-in for the Actipro WPF docking controls (ActiproSoftware.Windows.Controls.Docking) and
// their Prism region adapter (ActiproSoftware.Windows.Prism.Regions): plain WPF controls. The dock
// site is a tab control; each docking window is one of its tabs, whatever its kind.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Input;
using Microsoft.Practices.Prism.Regions;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]

namespace ActiproSoftware.Windows
{
    /// <summary>An item that a dock site region shows in a docking window: it names the kind of
    /// window it wants and is handed the window once it is created.</summary>
    public interface IDockingWindowItem
    {
        DockingWindowItemType GetDockingWindowItemType(object item);

        void Initialize(DockingWindow dockingWindow, object item);
    }
}

namespace ActiproSoftware.Windows.Input
{
    public static class DockingCommands
    {
        /// <summary>Closes the docking window it is raised in.</summary>
        public static readonly RoutedUICommand CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(DockingCommands));
    }
}

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>The kinds of docking window an item can ask for.</summary>
    public enum DockingWindowItemType
    {
        Document,
        Tool,
        MultiUseTabbed,
        Regular,
        DocumentWindow,
        MdiDocument,
        Linked,
        MenuTab
    }

    /// <summary>Hosts docking windows, one tab each.</summary>
    public class DockSite : TabControl
    {
    }

    /// <summary>A window of a dock site: a tab headed by its image, title and a close button.</summary>
    public class DockingWindow : TabItem
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DockingWindow));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(DockingWindow));

        public DockingWindow()
        {
            var image = new System.Windows.Controls.Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding("ImageSource") { Source = this });
            var title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            var close = new Button { Content = "\u00d7", Command = DockingCommands.CloseWindow, Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0) };
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(image);
            header.Children.Add(title);
            header.Children.Add(close);
            Header = header;
            CommandBindings.Add(new CommandBinding(DockingCommands.CloseWindow, (sender, e) => Close()));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>The kind of window its item asked for; every kind shows as a tab here.</summary>
        public DockingWindowItemType ItemType { get; set; }

        /// <summary>Raised once the window has left its dock site.</summary>
        public event EventHandler Closed;

        /// <summary>Takes the window off its dock site.</summary>
        public void Close()
        {
            var site = Parent as DockSite;
            if (site != null)
                site.Items.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace ActiproSoftware.Windows.Prism.Regions
{
    /// <summary>Shows a region's items in a dock site: each item added gets a docking window whose
    /// data context is the item and whose content is its own ContentControl holding the item (a
    /// DataTemplate for the item's type draws it, one view per window), titled
    /// from the item's Title and ImageSource. An IDockingWindowItem chooses the window's kind and is
    /// handed its window. Activating an item selects its window; closing the window removes the
    /// item from the region.</summary>
    public class DockSiteRegionAdapter : RegionAdapterBase<DockSite>
    {
        public DockSiteRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, DockSite regionTarget)
        {
            var windows = new Dictionary<object, DockingWindow>();
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (object item in e.NewItems)
                    {
                        var window = new DockingWindow { Content = new ContentControl { Content = item }, DataContext = item };
                        window.SetBinding(DockingWindow.TitleProperty, "Title");
                        window.SetBinding(DockingWindow.ImageSourceProperty, "ImageSource");
                        var dockingItem = item as IDockingWindowItem;
                        if (dockingItem != null)
                            window.ItemType = dockingItem.GetDockingWindowItemType(item);
                        window.Closed += (s, a) => region.Remove(item);
                        windows[item] = window;
                        regionTarget.Items.Add(window);
                        if (dockingItem != null)
                            dockingItem.Initialize(window, item);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (object item in e.OldItems)
                    {
                        DockingWindow window;
                        if (windows.TryGetValue(item, out window))
                        {
                            windows.Remove(item);
                            regionTarget.Items.Remove(window);
                        }
                    }
                }
            };
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                DockingWindow window;
                if (e.Action == NotifyCollectionChangedAction.Add && windows.TryGetValue(e.NewItems[0], out window))
                    regionTarget.SelectedItem = window;
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }
}
