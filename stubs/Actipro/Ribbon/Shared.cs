// Stand-in for Actipro's shared WPF helpers: the theme manager (ActiproSoftware.Windows.Themes)
// and the tree helper (ActiproSoftware.Windows.Media). The stand-in controls draw with WPF's own
// theme, so the theme manager only keeps the choice it is given.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ActiproSoftware.Windows.Themes
{
    public static class ThemeManager
    {
        /// <summary>Whether controls follow the operating system's theme.</summary>
        public static bool AreNativeThemesEnabled { get; set; }

        /// <summary>The name of the theme in use.</summary>
        public static string CurrentTheme { get; set; }
    }
}

namespace ActiproSoftware.Windows.Media
{
    public static class VisualTreeHelperExtended
    {
        /// <summary>Returns the nearest ancestor of the element (through the visual tree, and the
        /// logical tree where there is no visual parent) that is of the type, or null.</summary>
        public static DependencyObject GetAncestor(DependencyObject obj, Type ancestorType)
        {
            DependencyObject current = obj;
            while (current != null)
            {
                DependencyObject parent = (current is Visual || current is Visual3D) ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
                if (current != null && ancestorType.IsInstanceOfType(current))
                    return current;
            }
            return null;
        }
    }
}
