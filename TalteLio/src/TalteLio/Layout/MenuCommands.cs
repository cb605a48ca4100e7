/*
 * Provides one shared ribbon exit command with the Alt+F4 gesture and the label "Exit". The
 * command is created on first access, and every later access returns that same instance.
 */
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace TalteLio.Layout
{
    public class MenuCommands
    {
        /// <summary>
        /// Stays null until the ApplicationExit getter first runs.
        /// </summary>
        private static RibbonCommand applicationExit;
        /// <summary>
        /// Gets the value of the ApplicationExit bindable property.
        /// </summary>
        public static RibbonCommand ApplicationExit
        {
            get
            {
                if (applicationExit == null)
                    applicationExit = new RibbonCommand("ApplicationExit", typeof(Ribbon), "Alt+F4", null, "Exit");
                return applicationExit;
            }
        }
    }
}
