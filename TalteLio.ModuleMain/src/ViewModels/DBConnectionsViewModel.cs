using ActiproSoftware.Windows.Controls.Docking;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Domain.Services;
using TalteLio.Infrastructure;


namespace TalteLio.ModuleMain.ViewModels
{
    /// <summary>
    /// Provides stateful bindings for the DBConnectionsView UI.
    /// </summary>
    public class DBConnectionsViewModel : DockingItemViewModelBase
    {
        private const string _title = "DB Connections";

        /// <summary>
        /// Provides the delegated event-handling between objects.  Used in this
        /// class to respond to changes of the saved connections.
        /// </summary>
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Provides the domain proxy handed to the database object query factory.
        /// </summary>
        private IDomainProxy _domainProxy;

        /// <summary>
        /// Provides an Observable ViewModel that can be bound by the View.
        /// </summary>
        private ObservableCollection<DbConnection> modelConnections;

        /// <summary>
        /// Provides stateful behavior for the Command button.
        /// </summary>
        private DelegateCommand addCommand;

        /// <summary>
        /// Provides stateful behavior for the Command button.
        /// </summary>
        private DelegateCommand deleteCommand;

        /// <summary>
        /// Provides stateful behavior for the Command button.
        /// </summary>
        private DelegateCommand saveCommand;

        /// <summary>
        /// Provides stateful behavior for the Command button.
        /// </summary>
        private DelegateCommand closeCommand;

        /// <summary>
        /// Provides stateful behavior for the Command button.
        /// </summary>
        private DelegateCommand testCommand;

        /// <summary>
        /// Provides data for the Saved Connection Strings combobox.
        /// </summary>
        private DbConnection selectedConnection;

        /// <summary>
        /// Initializes a new instance of the DBConnectionsViewModel class and receives
        /// dependency injection for all supporting services.
        /// </summary>
        /// <param name="eventAggregator">the application's event aggregator</param>
        /// <param name="proxy">the application's domain proxy</param>
        public DBConnectionsViewModel(IEventAggregator eventAggregator, IDomainProxy proxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = proxy;

            // Initialize Observable Collections
            ModelConnections = new ObservableCollection<DbConnection>();

            // Initialize Commands
            AddCommand = new DelegateCommand(this.Add, CanAdd);
            DeleteCommand = new DelegateCommand(this.Delete, CanDelete);
            TestCommand = new DelegateCommand(this.Test, CanTest);
            // Every command must exist before SelectedConnection is first assigned, because its
            // setter calls RaiseCanExecuteChanged on Save, Delete and Test.
            SaveCommand = new DelegateCommand(this.Save, CanSave);
            CloseCommand = new DelegateCommand(this.Close, CanClose);

            // Register all local event handlers
            SubscriptionToken token = _eventAggregator.GetEvent<MainModule.DbConnectionsChangedEvent>().Subscribe(this.RefreshDbConnections);
        }


        #region Observable Collections

        /// <summary>
        /// Returns an ObservableCollection of DbConnection.  This kind of collection
        /// supports data-binding, so the WPF visual will respond and update whenever
        /// the collection updates.
        /// </summary>
        public ObservableCollection<DbConnection> ModelConnections
        {
            get { return modelConnections; }
            set { modelConnections = value; }
        }

        /// <summary>
        /// Gets the AddCommand.
        /// </summary>
        public DelegateCommand AddCommand
        {
            get { return addCommand; }
            set { addCommand = value; }
        }

        /// <summary>
        /// Gets the DeleteCommand.
        /// </summary>
        public DelegateCommand DeleteCommand
        {
            get { return deleteCommand; }
            set { deleteCommand = value; }
        }

        /// <summary>
        /// Gets the SaveCommand.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get { return saveCommand; }
            set { saveCommand = value; }
        }

        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        public DelegateCommand CloseCommand
        {
            get { return closeCommand; }
            set { closeCommand = value; }
        }

        /// <summary>
        /// Gets the TestCommand.
        /// </summary>
        public DelegateCommand TestCommand
        {
            get { return testCommand; }
            set { testCommand = value; }
        }

        #endregion

        #region Core DockingItemViewModelBase-Related Methods

        /// <summary>
        /// Performs any initialization requiring UI dispatcher-related calls.  This may
        /// not be needed much, but provides an opportunity after the ViewModel has been
        /// contructed to run behind-the-scenes initialization work.
        /// </summary>
        /// <param name="dockingWindow">the window containing the docked UI control that the Data Context is bound to</param>
        /// <param name="item">the docked UI control that the Data Context is bound to</param>
        public override void Initialize(DockingWindow dockingWindow, object item)
        {
            base.Initialize(dockingWindow, item);

            // Populate the ObservableCollection so the window contains data
            this.RefreshDbConnections("");
        }

        /// <summary>
        /// Runs on every DbConnectionsChangedEvent, including the one Save publishes, so the panel
        /// reloads its own file after each save. The msg argument is not read. Each line of the
        /// file becomes one DbConnection with that line as ConnectionDetails, so a blank line still
        /// yields an entry.
        /// </summary>
        public void RefreshDbConnections(string msg)
        {
            // Indicate that a long-running task has started
            UIServices.SetBusyState();

            // Clear the Observable Collection
            this.ModelConnections.Clear();
            
            // construct a stream of the connection data
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();
            // OpenOrCreate lets the first run, before any save, read an empty new file instead of
            // throwing. The StreamReader below owns this stream and closes it when disposed.
            IsolatedStorageFileStream stream = new IsolatedStorageFileStream(SaveLoadServices.msDbConnectionFileName, FileMode.OpenOrCreate, store);

            using (StreamReader sr = new StreamReader(stream))
            {
                string connectionString = sr.ReadLine();
                while (connectionString != null)
                {
                    DbConnection newConnection = new DbConnection { ConnectionDetails = connectionString };
                    this.ModelConnections.Add(newConnection);

                    // read the next record
                    connectionString = sr.ReadLine();
                }
            }
            store.Dispose();

            if (this.ModelConnections.Count > 0)
            {
                // Reselecting the first entry enables Delete, Test and Save through the
                // SelectedConnection setter. With three saved lines, the first line's connection
                // is the one shown.
                this.SelectedConnection = this.ModelConnections[0];
            }
        }



        #endregion

        #region Add Command

        /// <summary>
        /// Called when CanAdd changes status. 
        /// </summary>
        /// <returns>if Add command is available</returns>
        private bool CanAdd()
        {
            return true;
        }

        /// <summary>
        /// Called when the Add button is pushed.  
        /// </summary>
        private void Add()
        {
            DbConnection newConnection = new DbConnection();
            // The placeholder alias marks the unsaved entry. Selecting it immediately enables
            // Delete, Test and Save.
            newConnection.DbAlias = "[new]";
            this.ModelConnections.Add(newConnection);
            this.SelectedConnection = newConnection;
        }

        #endregion

        #region Delete Command

        /// <summary>
        /// Called when CanDelete changes status. 
        /// </summary>
        /// <returns>if Delete command is available</returns>
        private bool CanDelete()
        {
            return this.SelectedConnection != null;
        }

        /// <summary>
        /// Called when the Delete button is pushed.  
        /// </summary>
        private void Delete()
        {
            // locate the model that needs to be removed
            DbConnection deleted = this.SelectedConnection;

            // .. but first adjust the selected index to something safe
            if (this.ModelConnections.Count > 1)
            {
                // A new selection is chosen before the removal, so the bound combobox never holds
                // an item that is gone from the collection. With more than one item, some other
                // entry always exists, so this is never null. It picks the first remaining entry,
                // not the neighbour of the deleted one.
                this.SelectedConnection = this.ModelConnections.FirstOrDefault(c => c != deleted);
            }
            else
            {
                // Removing the last entry clears the selection, which disables Delete, Test and
                // Save.
                this.SelectedConnection = null;
            }

            // remove the item
            bool removed = this.ModelConnections.Remove(deleted);
            deleted = null;
        }

        #endregion

        #region Test Command

        /// <summary>
        /// Called when CanTest changes status. 
        /// </summary>
        /// <returns>if Test command is available</returns>
        private bool CanTest()
        {
            return this.SelectedConnection != null;
        }

        /// <summary>
        /// Called when the Test button is pushed.  
        /// </summary>
        private void Test()
        {
            // Indicate that a long-running task has started
            UIServices.SetBusyState();

            try
            {
                string connectionString;
                
                connectionString = this.SelectedConnection.ConnectionString;
                // The query implementation is chosen from the selected connection's Vendor, so
                // changing the vendor changes how the test connects.
                DataLayer.IDbObjectQuery sourceObjectQuery = DataLayer.DbObjectQueryFactory.GetDbObjectQuery(_domainProxy, this.SelectedConnection.Vendor);
                bool connectStatus = sourceObjectQuery.TestConnection(connectionString);
                MessageBoxResult result = connectStatus
                    ? MessageBox.Show("Connection Successful", "Connection Confirmation", MessageBoxButton.OK, MessageBoxImage.Information)
                    : MessageBox.Show("Connection Failed", "Connection Confirmation", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            catch (Exception ex)
            {
                // GetBaseException reports the innermost exception's message, so a driver error
                // wrapped in other exceptions is still the text the user sees.
                MessageBoxResult result = MessageBox.Show(String.Format("Connection Failed: {0}", ex.GetBaseException().Message), "Connection Confirmation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Save Command

        /// <summary>
        /// Called when CanSave changes status.  The save is only available if
        /// an item is selected.
        /// </summary>
        /// <returns>if Save command is available</returns>
        private bool CanSave()
        {
            return this.SelectedConnection != null;
        }

        /// <summary>
        /// Called when the Save button is pushed.  
        /// </summary>
        private void Save()
        {
            // Indicate that a long-running task has started
            UIServices.SetBusyState();

            // Construct the saved file
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();
            // FileMode.Create truncates the existing file, so deleted connections do not survive.
            // The whole list is rewritten in collection order, and that order decides which entry
            // the reload selects.
            IsolatedStorageFileStream stream = new IsolatedStorageFileStream(SaveLoadServices.msDbConnectionFileName, FileMode.Create, store);
            using (StreamWriter sw = new StreamWriter(stream))
            {
                foreach (var connection in this.ModelConnections)
                {
                    // Only ConnectionDetails is written, one per line, matching what
                    // RefreshDbConnections reads back.
                    sw.WriteLine(connection.ConnectionDetails);
                }
                
            }
            store.Dispose();

            // Let the world know that the saved connections need to be reloaded
            _eventAggregator.GetEvent<MainModule.DbConnectionsChangedEvent>().Publish("DbConnections");

            // Let the world know that the Save happened
            _eventAggregator.GetEvent<NotificationEvent>().Publish("DB Connections Saved.");

            // Once the connections have been saved, there should also not be a selected item
            this.SelectedConnection = null;
        }

        #endregion

        #region Close Command

        /// <summary>
        /// Called when CanClose changes status.  The close is always available
        /// </summary>
        /// <returns>if Close command is available</returns>
        private bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Called when the Close button is pushed.  The close acts normally, but
        /// closing via the X button should as well.
        /// </summary>
        private void Close()
        {
            base.Close();
        }

        #endregion

        #region Simple Properties

        /// <summary>
        /// The SelectedConnection is a simple property that is used by
        /// the viewmodel internally and is exposed as a backing data source
        /// for the saved connection combobox.  Changing this property raises
        /// property change notifications and refreshes the command states.
        /// </summary>
        public DbConnection SelectedConnection
        {
            get { return this.selectedConnection; }
            set
            {
                this.selectedConnection = value;
                // The derived properties below are all computed from SelectedConnection, so each
                // must be re-notified here or the bound controls keep stale values.
                NotifyPropertyChanged("SelectedConnection");                 // two-way ViewModel binding
                NotifyPropertyChanged("IsTrustedConnection");                
                NotifyPropertyChanged("IsTrustedConnectionAvailable");                
                NotifyPropertyChanged("IsUserRequired");                
                NotifyPropertyChanged("IsConnectionSelected");

                // CanSave, CanDelete and CanTest depend only on the selection. Add and Close are
                // always available and need no refresh.
                this.SaveCommand.RaiseCanExecuteChanged();
                this.DeleteCommand.RaiseCanExecuteChanged();
                this.TestCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Two-way ViewModel binding for the selected connection trusted connection value
        /// </summary>
        /// <remarks>
        /// <para>This connection property indicates that the connection string should use
        /// Integrated Security, if true.  The converse could also suggest the use of
        /// connection User and Password properties.</para>
        /// <para>Three business rules are exposed in for the UI to assist the tailoring
        ///  the use of the connection properties.  The IsTrustedConnectionAvailable determines
        /// that the connection provider vendor supports the Integrated Security property, that the IsUserRequired
        /// determines that User and Password need to be viewable, and that IsConnectionSelected is an
        /// additional confirmation that any connection is selected, even an empty one.</para>
        /// </remarks>
        public bool IsTrustedConnection
        {
            // With no selection this reads false, and setting it only raises notifications.
            get { return (this.SelectedConnection != null ? this.SelectedConnection.IsTrustedConnection : false); }
            set
            {
                if (this.SelectedConnection != null)
                {
                    this.SelectedConnection.IsTrustedConnection = value;
                }

                // IsUserRequired is derived from IsTrustedConnection, so both must be notified
                // together.
                NotifyPropertyChanged("IsTrustedConnection");
                NotifyPropertyChanged("IsUserRequired");
            }
        }

        /// <summary>
        /// Two-way ViewModel binding for the indicator if a saved connection is selected.
        /// </summary>
        public bool IsConnectionSelected
        {
            get { return (this.SelectedConnection != null ? true : false); }
        }

        /// <summary>
        /// Two-way ViewModel binding for the indicator if the Trusted Connection feature
        /// is available from the selected provider.
        /// </summary>
        public bool IsTrustedConnectionAvailable
        {
            // With no selection this is true. With a selection it is true only for SQL Server.
            get { return (this.SelectedConnection != null ? this.SelectedConnection.Vendor == DBVendor.SQLServer : true); }
        }

        /// <summary>
        /// Two-way ViewModel binding for the indicator if the Trusted Connection is not in effect.  Indicates
        /// that the user has not opted to use Integrated Security.
        /// </summary>
        public bool IsUserRequired
        {
            // True when nothing is selected or when the selected connection does not use a trusted
            // connection. This is always the inverse of IsTrustedConnection while a connection is
            // selected.
            get { return (this.SelectedConnection != null ? ((this.SelectedConnection.IsTrustedConnection == false) ? true : false) : true); }
        }

        #endregion

        #region Method Overrides

        /// <summary>
        /// Returns a DockingWindowItemType enumeration value for the specified ViewModel.
        /// </summary>
        /// <param name="item">the ViewModel in question, which has the Content property set to a View, typically, as well as the DataContext assigned to a docking window</param>
        /// <returns>a MultiUseTabbed item</returns>
        public override ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType GetDockingWindowItemType(object item)
        {
            // Every instance of this panel is hosted as a MultiUseTabbed docking item.
            return DockingWindowItemType.MultiUseTabbed;
        }

        #endregion

    }

}
