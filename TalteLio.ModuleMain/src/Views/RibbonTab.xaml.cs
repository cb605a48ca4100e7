/*
 * Routes ribbon menu commands to a shared MainModule and handles the help and exit commands
 * itself. The constructor stores the module in a static field and then binds each menu command to
 * a handler on this tab. Because the handlers are static and read that field, every handler calls
 * the module passed to the most recently constructed tab. The help handler opens a compiled help
 * file next to the assembly, and the exit handler either navigates back to the start page when
 * browser-hosted or closes the hosting window.
 */
using TalteLio.Contracts;
using TalteLio.ModuleMain.Commands;
using TalteLio.ModuleMain.Views;

using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Media;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace TalteLio.ModuleMain.Views
{
  /// <summary>
  /// Interaction logic for RibbonTab.xaml
  /// </summary>
  public partial class RibbonTab : Tab, Microsoft.Practices.Prism.Regions.IRegionMemberLifetime
  {
    /// <summary>
    /// Shared by all instances and overwritten by each constructor call, so the static handlers
    /// below act on the latest module.
    /// </summary>
    private static MainModule _mainModule;

    /// <summary>
    /// The module is stored before the bindings are added, so it is already set when any bound
    /// command first executes.
    /// </summary>
    public RibbonTab(MainModule mainModule)
    {
      _mainModule = mainModule;

      InitializeComponent();

      // Bindings on the tab handle these routed commands when they are raised from within the tab.
      // Because no CanExecute handler is given, each command counts as enabled whenever it reaches
      // its binding.
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayEntities, OnDisplayEntitiesExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayMappingDocuments, OnDisplayMappingDocumentsExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayRules, OnDisplayRulesExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayContexts, OnDisplayContextsExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplaySearch, OnDisplaySearchExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayHistory, OnDisplayHistoryExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayRequirements, OnDisplayRequirementsExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DisplayDataTypes, OnDisplayDataTypesExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.DBConnections, OnDBConnectionsExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.ImportDatabase, OnImportDatabaseExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.ImportSchema, OnImportSchemaExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.TestRestInterface, OnTestRestInterfaceExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.PublishEntity, OnPublishEntityExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.PublishMappingDoc, OnPublishMappingDocExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.Help, OnHelpExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.About, OnAboutExecuted));
      this.CommandBindings.Add(new CommandBinding(
        MenuCommands.ApplicationExit, this.applicationExitCommand_Execute));
    }

    /// <summary>
    /// Returning true tells the Prism region to keep this view instead of removing it when it is
    /// deactivated.
    /// </summary>
    public bool KeepAlive
    {
      get { return true; }
    }
    private static void OnDisplayEntitiesExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayEntities();
    }
    private static void OnDisplayMappingDocumentsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayMappingDocuments();
    }
    private static void OnDisplayRulesExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayRules();
    }
    private static void OnDisplayContextsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayContexts();
    }
    private static void OnDisplaySearchExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplaySearch();
    }
    private static void OnDisplayHistoryExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayHistory();
    }
    private static void OnDisplayRequirementsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayRequirements();
    }
    private static void OnDisplayDataTypesExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DisplayDataTypes();
    }
    private static void OnImportDatabaseExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.ImportDatabase();
    }
    private static void OnImportSchemaExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.ImportSchema();
    }
    private static void OnTestRestInterfaceExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.TestRestInterface();
    }
    private static void OnPublishEntityExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.PublishEntity();
    }
    private static void OnPublishMappingDocExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // The publish-mapping-document command maps to the module's Publish method.
      _mainModule.Publish();
    }
    private static void OnDBConnectionsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.DBConnections();
    }
    private static void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      string helpFile = "";
      // The path is the executing assembly's directory plus a fixed file name. For example, an
      // assembly in C:\App gives C:\App\TalteLio.chm.
      helpFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\TalteLio.chm";
      try
      {
        // Process.Start opens the file with the shell's associated viewer. Any exception, such as
        // a missing file or a missing file association, falls through to the same warning below.
        Process.Start(helpFile);
      }
      catch (Exception)
      {
        MessageBoxResult result = MessageBox.Show(
          $"Help file '{helpFile}' has not been created.\n\nTherefore, help is not available for this software.",
          "Warning",
          MessageBoxButton.OK,
          MessageBoxImage.Warning);
      }
    }
    private static void OnAboutExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      _mainModule.About();
    }
    private void applicationExitCommand_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // When the application runs hosted in a browser there is no window to close, so the exit
      // command works through page navigation instead.
      if (BrowserInteropHelper.IsBrowserHosted)
      {
        //navigate back if current page is not first page
        var  mainPage = (Page)VisualTreeHelperExtended.GetAncestor(this, typeof(Page));
        // GetAncestor gives null when no Page encloses the tab, and then the confirmation dialog
        // is shown.
        if (mainPage != null)
        {
          if (mainPage.NavigationService.CanGoBack)
          {
            // This navigates forward to the application's startup URI rather than calling GoBack,
            // and the return skips the confirmation dialog.
            var navigated = mainPage.NavigationService.Navigate(Application.Current.StartupUri);
            return;
          }
        }

        //otherwise pop a do you wish to close dialog box
        MessageBoxResult result = MessageBox.Show("Are you sure you want to close this application");
      }
      else
      {
        // The tab is expected to sit directly in a Ribbon; the cast throws if its parent is
        // anything else.
        var ribbon = (Ribbon)this.Parent;
        var parentWindow = (Window)VisualTreeHelperExtended.GetAncestor(ribbon, typeof(Window));
        // If no window ancestor is found, nothing is closed and the command has no effect.
        if (parentWindow != null)
          parentWindow.Close();
      }
    }
  }
}
