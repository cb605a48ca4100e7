/*
 * Backs an editor for data types: it loads types and contexts from the domain proxy and narrows
 * the type list by a context filter. It also edits, saves, creates or deletes the selected type.
 * Property setters do most of the work. Setting the filter list restores the filter by ContextId,
 * and setting the filter reloads and filters the types and selects the first one. Setting the
 * selected type re-evaluates the commands and tracks edits. Initialise runs at construction and on
 * the data-type change event, which Save and DeleteDataType publish themselves, and
 * RefreshContexts also runs on the context change event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace TalteLio.ModuleMain.ViewModels
{
    public class DataTypeViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<DataType> _modelDataTypes;
        private ObservableCollection<Context> _modelContexts;
        /// <summary>
        /// Holds the same contexts as _modelContexts plus a "-" placeholder, kept in its own
        /// collection so inserting the placeholder leaves ModelContexts untouched.
        /// </summary>
        private ObservableCollection<Context> _modelContextFilters;
        private Context _selectedContextFilter;
        private DataType _selectedDataType;

        #endregion

        #region Constructors

        public DataTypeViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            SaveCommand = new DelegateCommand(Save, CanSave);
            CloseCommand = new DelegateCommand(Close, CanClose);
            CreateDataTypeCommand = new DelegateCommand(CreateDataType, CanCreateDataType);
            DeleteDataTypeCommand = new DelegateCommand(DeleteDataType, CanDeleteDataType);

            // Runs before the subscriptions below, so the first load happens here and later loads
            // come from the events.
            Initialise("");

            var dataTypesSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.DataTypesChangedEvent>()
                .Subscribe(Initialise);
            var contextsSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.ContextsChangedEvent>()
                .Subscribe(RefreshContexts);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Displaying Measure Types");
        }


        /// <summary>
        /// The string argument matches the event payload and is not read.
        /// </summary>
        private void Initialise(string msg)
        {
            RefreshContexts("");
            if (SelectedContextFilter == null)
            {
                if (ModelContextFilters != null)
                {
                    // Index 1 is the "-" placeholder that RefreshContexts inserts when at least
                    // one context exists, so with one context Count is 2 and the placeholder is
                    // chosen; with no contexts the placeholder sits alone at index 0 and nothing
                    // is chosen.
                    if (ModelContextFilters.Count > 1)
                        SelectedContextFilter = ModelContextFilters[1];
                }
            }
            // Reapplying the chosen filter reloads the data types from the domain proxy, so the
            // list still matches the filter shown.
            SelectedContextFilter = SelectedContextFilter;
            if (ModelDataTypes != null)
            {
                if (ModelDataTypes.Count > 0)
                    SelectedDataType = ModelDataTypes[0];
            }
        }
        #endregion

        #region Get & Set

        public ObservableCollection<DataType> ModelDataTypes
        {
            get { return _modelDataTypes; }
            set
            {
                _modelDataTypes = value;
                // A null value is stored but raises no change notification.
                if (_modelDataTypes != null)
                {
                    NotifyPropertyChanged("ModelDataTypes");
                }
            }
        }

        public ObservableCollection<Context> ModelContexts
        {
            get { return _modelContexts; }
            set
            {
                _modelContexts = value;
                if (_modelContexts != null)
                {
                    NotifyPropertyChanged("ModelContexts");
                }
            }
        }

        public Context SelectedContextFilter
        {
            get { return _selectedContextFilter; }

            set
            {
                // Each assignment queries the proxy again, so the list is fresh data rather than a
                // narrowing of the current list.
                _selectedContextFilter = value;
                //When the context is null or nullGuid refresh all data types
                if (_selectedContextFilter == null || _selectedContextFilter.ContextId == Guid.Empty)
                    ModelDataTypes = GetDataTypes();
                else
                {
                    //Grab a list of all DataTypes and filter these by the selected context
                    var fulldatatypeList = GetDataTypes();
                    // For a filter with ContextId X, only types whose ContextId equals X are kept.
                    ModelDataTypes = new ObservableCollection<DataType>(fulldatatypeList.Where(x => x.ContextId == _selectedContextFilter.ContextId).ToList());
                }
                    

                // Runs after ModelDataTypes is replaced, so the selection always comes from the
                // new list; an empty result clears it.
                SelectedDataType = ModelDataTypes.Count > 0
                    ? ModelDataTypes[0]
                    : null;

                NotifyPropertyChanged("SelectedContextFilter");
            }
        }

        public ObservableCollection<Context> ModelContextFilters
        {
            get { return _modelContextFilters; }
            set
            {
                // Captures the old filter's id before the list is swapped, or Guid.Empty when
                // nothing is selected.
                var selectedContextFilterId = Guid.Empty;
                if (SelectedContextFilter != null)
                    selectedContextFilterId = SelectedContextFilter.ContextId;

                _modelContextFilters = value;
                if (_modelContextFilters != null)
                {
                    NotifyPropertyChanged("ModelContextFilters");
                    // Matches by ContextId rather than reference because the new list holds fresh
                    // objects from the proxy; no match sets null, which makes the filter setter
                    // load all types.
                    SelectedContextFilter = _modelContextFilters.FirstOrDefault(x => x.ContextId == selectedContextFilterId);
                }
            }
        }

        public DataType SelectedDataType
        {
            get { return _selectedDataType; }
            set
            {
                if (_selectedDataType != null)
                    _selectedDataType.PropertyChanged -= DataType_PropertyChanged;
                _selectedDataType = value;
                NotifyPropertyChanged("SelectedDataType");

                // CloseCommand is left out because CanClose never changes.
                SaveCommand.RaiseCanExecuteChanged();
                DeleteDataTypeCommand.RaiseCanExecuteChanged();
                CreateDataTypeCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();

                if (SelectedDataType != null)
                {
                    // If the selected context is null, then we set this to the root context
                    if (SelectedDataType.Context == null)
                    {
                        // SingleOrDefault gives null when no context is named Root and throws when
                        // more than one is.
                        SelectedDataType.Context = ModelContexts.Where(c => c.Name == "Root").SingleOrDefault();
                    }

                    // Edits on the selected type must re-evaluate CanSave, so the handler below
                    // follows its changes; the previous selection's handler was removed above.
                    SelectedDataType.PropertyChanged += DataType_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Fires for any property of the selected type, since the handler does not read the
        /// property name.
        /// </summary>
        private void DataType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand CreateDataTypeCommand { get; set; }
        public DelegateCommand DeleteDataTypeCommand { get; set; }


        /// <summary>
        /// Reports Regular for every item.
        /// </summary>
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Regular;
        }

        #endregion

        #region Commands

        public bool CanCancel()
        {
            return SelectedDataType != null;
        }

        /// <summary>
        /// Discards unsaved edits by reloading contexts and types from the proxy through
        /// Initialise.
        /// </summary>
        public void Cancel()
        {
            UIServices.SetBusyState();
            Initialise("");
        }

        /// <summary>
        /// A dirty generated type with property errors can be saved, a dirty user-defined type with
        /// errors cannot, and a type that is not dirty never can.
        /// </summary>
        public bool CanSave()
        {
            if (SelectedDataType != null)
            {
                if (SelectedDataType.IsDirty)
                {
                    // For generated types the user has no editing capabilities, so the save button becomes available
                    if (!SelectedDataType.IsUserDefinedType)
                        return true;
                    return !SelectedDataType.HasPropertyErrors;
                }
            }
            return false;
        }

        public void Save()
        {
            UIServices.SetBusyState();

            DataType saveType = null;

            // Each failure kind goes to its own event; the specific catches must precede the
            // general one for C# to accept them.
            try
            {
                saveType = SelectedDataType;
                // The saved object returned by the proxy replaces the local one and goes to the
                // end of the list. The proxy is called first, so a failed save leaves the edited
                // type in the list.
                var saved = _domainProxy.SaveDataType(saveType);
                var removed = ModelDataTypes.Remove(saveType);
                ModelDataTypes.Add(saved);
                // The name is taken from the type saved: the list's selection is cleared when it
                // is removed, so SelectedDataType is null by now.
                _eventAggregator.GetEvent<MainModule.DataTypesChangedEvent>().Publish("The Data Type " + saveType.Name + " has been saved.");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Save Complete");
            }
            catch (UserException ex)
            {
                _eventAggregator.GetEvent<UserExceptionEvent>().Publish(ex);
            }
            catch (DataLayerException ex)
            {
                _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(ex);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }

        }

        /// <summary>
        /// A new type cannot be started while the selected one has property errors; with nothing
        /// selected creation is allowed.
        /// </summary>
        private bool CanCreateDataType()
        {
            if (SelectedDataType != null)
                return !_selectedDataType.HasPropertyErrors;
            return true;
        }

        private void CreateDataType()
        {
            DataType dataType = null;
            dataType = new DataType {IsUserDefinedType = true};
            // The new type is only added to the local list and reaches the proxy when saved; it
            // has no Context, so selecting it lets the SelectedDataType setter give it the Root
            // context.
            ModelDataTypes.Add(dataType);

            SelectedDataType = dataType;
        }

        /// <summary>
        /// Only user-defined types can be deleted.
        /// </summary>
        public bool CanDeleteDataType()
        {
            if (SelectedDataType != null)
                return SelectedDataType.IsUserDefinedType; return false;
        }

        public void DeleteDataType()
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Confirm Delete " + SelectedDataType.Name,
                "Delete Data Type Confirmation", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            // Nothing changes unless the user answers Yes.
            if (messageBoxResult == System.Windows.MessageBoxResult.Yes)
            {
                UIServices.SetBusyState();

                try
                {
                    // The proxy delete runs before the local removal, so a failure leaves the type
                    // listed.
                    var deleted = _domainProxy.DeleteDataType(SelectedDataType.DataTypeId);

                    // Captured before removal so its name is still available for the message.
                    var deletedType = SelectedDataType;
                    var removed = ModelDataTypes.Remove(SelectedDataType);
                    // Publishing this also reruns Initialise here through the subscription,
                    // reloading the lists.
                    _eventAggregator.GetEvent<MainModule.DataTypesChangedEvent>().Publish("The Data Type " + deletedType.Name + " has been deleted.");
                    _eventAggregator.GetEvent<NotificationEvent>().Publish("Delete Complete");
                }
                catch (Exception ex)
                {
                    // Unlike Save, every failure here goes to the general ExceptionEvent.
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                }
            }
        }

        public bool CanClose()
        {
            return true;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Each call queries the proxy anew and wraps the result in a new collection.
        /// </summary>
        private ObservableCollection<DataType> GetDataTypes()
        {
            return new ObservableCollection<DataType>(_domainProxy.GetDataTypes());
        }

        /// <summary>
        /// Called by Initialise and on ContextsChangedEvent; the message is not read.
        /// </summary>
        public void RefreshContexts(string msg)
        {
            ModelContexts = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // A second query gives a separate collection; assigning it also restores the filter
            // and reloads the data types through the setters.
            ModelContextFilters = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // The placeholder sits second, or first when GetContexts returns none, since Insert
            // throws past Count. It goes in after the setter has already restored the selection.
            ModelContextFilters.Insert(Math.Min(1, ModelContextFilters.Count), new Context() { Name = "-" });
            // Repeats the Root fallback from the SelectedDataType setter against the freshly
            // loaded contexts.
            if (SelectedDataType != null)
            {
                // If the selected context is null, then we set this to the root context
                if (SelectedDataType.Context == null)
                {
                    SelectedDataType.Context = ModelContexts.Where(c => c.Name == "Root").SingleOrDefault();
                }
            }

        }
        #endregion

    }
}
