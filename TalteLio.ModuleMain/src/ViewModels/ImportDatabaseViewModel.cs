/*
 * A docking document that imports a database object as a domain entity: the user picks a saved
 * connection, lists its tables, views or stored procedures, selects one to see its attributes, and
 * saves it into a chosen context. Initialise loads contexts from the domain proxy and connection
 * strings from a per-user isolated-storage file, selecting the first of each. Refresh and object
 * selection both query through a vendor-specific query object built from SelectedConnection, so a
 * connection must be selected before either runs. Import copies the displayed attributes into a
 * new Entity, saves it through the proxy and reports the outcome through aggregator events.
 * Setters re-evaluate the Refresh and Import commands so the UI enables them only when their
 * inputs exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using ActiproSoftware.Windows.Controls.Docking;

using TalteLio.Domain.Services;
using TalteLio.Domain.Model;
using TalteLio.Services;
using TalteLio.Contracts;
using TalteLio.Infrastructure;
using TalteLio.DataLayer;

namespace TalteLio.ModuleMain.ViewModels
{
    public class ImportDatabaseViewModel : DockingItemViewModelBase  
    {
        private const string _title = "Import Database Interface";


        public ImportDatabaseViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            ModelConnections = new ObservableCollection<DbConnection>();
            ModelDbObjects = new ObservableCollection<DbObject>();
            ModelDbAttributes = new ObservableCollection<Domain.Model.Attribute>();      


            RefreshCommand = new DelegateCommand(Refresh, CanRefresh);
            // Import stays disabled until SelectedDbObject is set, and its setter raises the
            // change.
            ImportCommand = new DelegateCommand(Import, CanImport);                        
            CloseCommand = new DelegateCommand(base.Close, CanClose);

            // Initialise takes the event's string payload, so any change to the saved connections
            // reloads contexts and connections in this view.
            SubscriptionToken dbConnectionChangedSubscriptionToken = eventAggregator.GetEvent<MainModule.DbConnectionsChangedEvent>().Subscribe(Initialise);
        }

  
        #region Properties
        public ObservableCollection<DbConnection> ModelConnections { get; set; }
        public ObservableCollection<DbObject> ModelDbObjects { get; set; }
        public ObservableCollection<Domain.Model.Attribute> ModelDbAttributes { get; set; }

        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand ImportCommand { get; set; }
        #endregion
  

        #region Public Methods

        public override void Initialize(DockingWindow dockingWindow, object item)
        {
            base.Initialize(dockingWindow, item);

            // Initialise ignores its argument, so the empty string only satisfies the
            // event-handler signature.
            Initialise("");
        }

        public void Initialise(string msg)
        {
            //Refresh Contexts
            RefreshContexts("");
            // When no contexts come back, SelectedContext is not cleared and keeps any earlier
            // value.
            if ((ModelContexts != null) && (ModelContexts.Count > 0)) { SelectedContext = ModelContexts[0]; }

            // Cleared first because Initialise runs again on every connection-change event, and
            // rereading would otherwise duplicate entries.
            ModelConnections.Clear();

            //Retrieve saved connections
            IsolatedStorageFile connectionStore = IsolatedStorageFile.GetUserStoreForAssembly();
            // OpenOrCreate means a first run with no saved file reads an empty file, leaving
            // ModelConnections empty rather than throwing.
            using (IsolatedStorageFileStream connectionStream =
                        new IsolatedStorageFileStream(SaveLoadServices.msDbConnectionFileName, FileMode.OpenOrCreate, connectionStore))
            {
                using (StreamReader connectionStreamReader = new StreamReader(connectionStream))
                {
                    string s = connectionStreamReader.ReadLine();
                    while (s != null)
                    {
                        // One connection per line, blank lines included, since ReadLine returns an
                        // empty string for them and null only at end of file; three lines give
                        // three connections.
                        DbConnection connection = new DbConnection() { ConnectionDetails = s };
                        ModelConnections.Add(connection);
                        s = connectionStreamReader.ReadLine();
                    }
                }
            }
            // Disposed after the using blocks have closed the reader and stream that depend on it.
            connectionStore.Dispose();

            // With no saved connections, SelectedConnection is left as it was rather than set to
            // null.
            if (ModelConnections.Count > 0) { SelectedConnection = ModelConnections[0]; }
        }

        private void RefreshContexts(string msg)
        {
            ModelContexts = GetContextList();
        }

        private ObservableCollection<Context> GetContextList()
        {
            try
            {
                // Any exception from GetContexts is rethrown unchanged, and Initialise does not
                // catch it.
                return new ObservableCollection<Context>(_domainProxy.GetContexts());
            }
            catch
            {
                throw;
            }
        }


        private DbConnection _selectedConnection;
        public DbConnection SelectedConnection
        {
            get { return _selectedConnection; }
            set 
            { 
                _selectedConnection = value;
                // Clearing the selection sends no property notification, so a bound view may still
                // show the old connection.
                if (_selectedConnection != null)
                {
                    NotifyPropertyChanged("SelectedConnection");
                }
                // Refresh needs a connection to query, so it follows every change, including null.
                RefreshCommand.RaiseCanExecuteChanged();
            }
        }


        private DbObjectType _selectedDbObjectType;
        public DbObjectType SelectedDbObjectType
        {
            get { return _selectedDbObjectType; }
            // Changing the type does not reload ModelDbObjects; the list changes only when Refresh
            // runs.
            set { _selectedDbObjectType = value; NotifyPropertyChanged("SelectedDbObjectType"); }
        }


        private DbObject _selectedDbObject;
        public DbObject SelectedDbObject
        {
            get { return _selectedDbObject; }
            set 
            { 
                UIServices.SetBusyState();

                _selectedDbObject = value;

                // Setting null neither clears ModelDbAttributes nor queries, so the previous
                // attributes stay listed while Import is disabled.
                if (_selectedDbObject != null)
                {
                    //select the attributes for the selected dbobject
                    ModelDbAttributes.Clear();
                    // Needs SelectedConnection to be non-null, both for the connection string and
                    // for choosing the vendor's query.
                    var attributes = SelectedDbObjectQuery.GetDbObjectAttributes(SelectedConnection.ConnectionString, _selectedDbObject);
                    foreach (var attr in attributes)
                    {
                        ModelDbAttributes.Add(attr);
                    }
                    // Raised in addition to the collection's own change events, for bindings that
                    // watch the property itself.
                    NotifyPropertyChanged("ModelDbAttributes");
                }

                ImportCommand.RaiseCanExecuteChanged();
            }
        }


        private ObservableCollection<Context> _modelContexts;
        public ObservableCollection<Context> ModelContexts
        {       
           get { return _modelContexts;  }
           set { _modelContexts = value; 

                 // A null list is stored but not announced.
                 if (_modelContexts != null)
                 { 
                    NotifyPropertyChanged("ModelContexts"); 
                 }
           }
        }

        private Context _selectedContext;
        public TalteLio.Domain.Model.Context SelectedContext
        {
            get { return _selectedContext; }
            set { _selectedContext = value;
                  if (_selectedContext != null) { 
                      NotifyPropertyChanged("SelectedContext");
                 }
            }
        }

        public bool CanRefresh()
        {
            return SelectedConnection != null;
        }

        public void Refresh()
        {
            UIServices.SetBusyState();

            ModelDbObjects.Clear();

            // Each case replaces this list; the default case leaves ModelDbObjects empty because
            // it was cleared above.
            var theList = new List<DbObject>();

            switch (SelectedDbObjectType)
            {
                case DbObjectType.Table:
                    theList = SelectedDbObjectQuery.GetDbTables(SelectedConnection.ConnectionString);
                    break;
                case DbObjectType.View:
                    theList = SelectedDbObjectQuery.GetDbViews(SelectedConnection.ConnectionString);
                    break;
                case DbObjectType.StoredProcedure:
                    theList = SelectedDbObjectQuery.GetDbProcedures(SelectedConnection.ConnectionString);
                    break;
                default:
                    theList = new List<DbObject>();
                    break;
            } 

            foreach (var dbo in theList)
            {
                ModelDbObjects.Add(dbo);
            }
        }

        IDbObjectQuery SelectedDbObjectQuery
        {
            get
            {
                // A fresh query object is built on every access, keyed by the selected
                // connection's vendor, so reading this with no connection selected throws a
                // NullReferenceException.
                return DbObjectQueryFactory.GetDbObjectQuery(_domainProxy, SelectedConnection.Vendor);
            }
        }


        public bool CanImport()
        {
            return (SelectedDbObject == null ? false : true);
        }

        public void Import()
        {
            UIServices.SetBusyState();

            Entity dbEntity = new Entity();
            dbEntity.Name = SelectedDbObject.Name;
            // For a connection whose DbAlias is "Sales" this gives "Imported from Sales".
            dbEntity.Description = "Imported from " + SelectedConnection.DbAlias;
            // This call sits outside the try, so its failures propagate to the caller instead of
            // being published as events.
            dbEntity.EntityFormat = _domainProxy.GetEntityFormat(EntityFormatType.DbObject);
            
            try
            {
                dbEntity.Context = SelectedContext;
                // Copied into a new collection so that clearing ModelDbAttributes on a later
                // selection does not empty the entity's list; the attribute objects themselves are
                // shared.
                dbEntity.Attributes = new ObservableCollection<Domain.Model.Attribute>(ModelDbAttributes.ToList<Domain.Model.Attribute>());
                dbEntity = _domainProxy.SaveEntity(dbEntity);
                // Both notifications are published only after SaveEntity returns; any exception
                // skips them and goes to the matching catch.
                _eventAggregator.GetEvent<MainModule.EntitiesChangedEvent>().Publish("Refreshed");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Save Succeeded");

            }
            catch (UserException uex)
            {
                // The more specific exception types are caught first, so each reaches its own
                // event and only other exceptions fall through to ExceptionEvent.
                _eventAggregator.GetEvent<UserExceptionEvent>().Publish(uex);
            }
            catch (DataLayerException dlx)
            {
                _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dlx);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        public bool CanClose()
        {
            return true;
        }
        #endregion

        #region Helpers
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            // Every item this view model hosts opens as a document window, never as a tool window.
            return DockingWindowItemType.Document;
        }


        private IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;

        private string GetProvider(DBVendor vendor)
        {
            // Reads the vendor from SelectedConnection and returns the ADO.NET provider name for
            // SQL Server or Oracle, or null for any other vendor.
            if (SelectedConnection.Vendor == DBVendor.SQLServer)
            {
                return "System.Data.SqlClient";
            }
            else if (SelectedConnection.Vendor == DBVendor.Oracle)
            {
                return "System.Data.OracleClient";
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
