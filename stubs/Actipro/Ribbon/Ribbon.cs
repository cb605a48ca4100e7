// Stand-in for the Actipro WPF ribbon (ActiproSoftware.Windows.Controls.Ribbon, .Controls, .Input):
// plain WPF controls. The ribbon is a tab control whose tabs hold groups of large buttons; the
// ribbon window is a Window with a status bar along its bottom edge.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/ribbon", "ActiproSoftware.Windows.Controls.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/ribbon", "ActiproSoftware.Windows.Controls.Ribbon.Controls")]

namespace ActiproSoftware.Windows.Controls.Ribbon
{
    /// <summary>The ribbon: one tab page per Tab in Tabs.</summary>
    public class Ribbon : TabControl
    {
        public Ribbon()
        {
            Tabs = new TabCollection(this);
        }

        public TabCollection Tabs { get; private set; }

        /// <summary>The ribbon's tabs; each one added becomes an item, and so a logical child, of the ribbon.</summary>
        public class TabCollection : Collection<Tab>
        {
            private readonly Ribbon _ribbon;

            internal TabCollection(Ribbon ribbon)
            {
                _ribbon = ribbon;
            }

            protected override void InsertItem(int index, Tab item)
            {
                base.InsertItem(index, item);
                _ribbon.Items.Insert(index, item);
            }

            protected override void RemoveItem(int index)
            {
                _ribbon.Items.Remove(this[index]);
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, Tab item)
            {
                _ribbon.Items[index] = item;
                base.SetItem(index, item);
            }

            protected override void ClearItems()
            {
                foreach (Tab tab in this)
                    _ribbon.Items.Remove(tab);
                base.ClearItems();
            }
        }
    }

    /// <summary>A Window titled with the application name, with an optional status bar at the bottom.</summary>
    public class RibbonWindow : Window
    {
        public static readonly DependencyProperty StatusBarProperty = DependencyProperty.Register(
            "StatusBar", typeof(FrameworkElement), typeof(RibbonWindow),
            new PropertyMetadata(null, OnStatusBarChanged));

        private string _applicationName;

        public RibbonWindow()
        {
            var statusBar = new FrameworkElementFactory(typeof(ContentPresenter));
            statusBar.SetValue(DockPanel.DockProperty, Dock.Bottom);
            statusBar.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(StatusBarProperty));
            var dockPanel = new FrameworkElementFactory(typeof(DockPanel));
            dockPanel.AppendChild(statusBar);
            dockPanel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            adorner.AppendChild(dockPanel);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(adorner);
            Template = new ControlTemplate(typeof(RibbonWindow)) { VisualTree = border };
        }

        /// <summary>The application's name, shown as the window title.</summary>
        public string ApplicationName
        {
            get { return _applicationName; }
            set
            {
                _applicationName = value;
                Title = value;
            }
        }

        public FrameworkElement StatusBar
        {
            get { return (FrameworkElement)GetValue(StatusBarProperty); }
            set { SetValue(StatusBarProperty, value); }
        }

        private static void OnStatusBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (RibbonWindow)d;
            if (e.OldValue != null)
                window.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null)
                window.AddLogicalChild(e.NewValue);
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>A ribbon tab: its groups side by side, under the tab's label.</summary>
    [ContentProperty("Groups")]
    public class Tab : TabItem
    {
        public Tab()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            Content = panel;
            Groups = panel.Children;
        }

        public string Label
        {
            get { return (string)Header; }
            set { Header = value; }
        }

        public UIElementCollection Groups { get; private set; }
    }

    /// <summary>A labelled group of ribbon buttons.</summary>
    [ContentProperty("Items")]
    public class Group : GroupBox
    {
        public Group()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            Content = panel;
            Items = panel.Children;
        }

        public string Label
        {
            get { return (string)Header; }
            set { Header = value; }
        }

        public UIElementCollection Items { get; private set; }
    }

    /// <summary>A ribbon button: a large image over its label, with a tip.</summary>
    public class Button : System.Windows.Controls.Button
    {
        private readonly System.Windows.Controls.Image _image = new System.Windows.Controls.Image { Width = 32, Height = 32 };
        private readonly TextBlock _label = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };

        public Button()
        {
            var panel = new StackPanel();
            panel.Children.Add(_image);
            panel.Children.Add(_label);
            Content = panel;
        }

        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        public ImageSource ImageSourceLarge
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        public string ScreenTipDescription
        {
            get { return ToolTip as string; }
            set { ToolTip = value; }
        }
    }

    /// <summary>A tool tip with a header, a description and a footer.</summary>
    public class ScreenTip : ToolTip
    {
        private readonly TextBlock _header = new TextBlock { FontWeight = FontWeights.Bold };
        private readonly TextBlock _description = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
        private readonly TextBlock _footer = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 300, FontStyle = FontStyles.Italic };

        public ScreenTip()
        {
            var panel = new StackPanel();
            panel.Children.Add(_header);
            panel.Children.Add(_description);
            panel.Children.Add(_footer);
            Content = panel;
        }

        public string Header
        {
            get { return _header.Text; }
            set { _header.Text = value; }
        }

        public string Description
        {
            get { return _description.Text; }
            set { _description.Text = value; }
        }

        public string Footer
        {
            get { return _footer.Text; }
            set { _footer.Text = value; }
        }
    }

    /// <summary>The ribbon's application menu.</summary>
    public class ApplicationMenu : Menu
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    /// <summary>A routed command raised by ribbon buttons. The image and tip arguments are not
    /// kept: each ribbon button carries its own label, image and tip.</summary>
    public class RibbonCommand : System.Windows.Input.RoutedUICommand
    {
        public RibbonCommand(string name, Type ownerType, string text, ImageSource imageSourceLarge,
                             string imageSourceSmall, string screenTipDescription = null)
            : base(text, name, ownerType)
        {
        }
    }
}
