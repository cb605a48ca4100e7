/*
 * Backs a docked window that lists requirements, filters them by context, and lets the user
 * create, edit, save, cancel and delete them through the domain proxy. Contexts come from the
 * proxy into ModelContexts and ModelContextFilters, and every assignment to SelectedContextFilter
 * fetches the requirements again, filters them by ContextId and selects the first one. The
 * SelectedRequirement setter moves a PropertyChanged handler between requirements and re-raises
 * CanExecuteChanged, so the command buttons follow edits. Save and delete publish
 * RequirementsChangedEvent, which this class also subscribes to, so each successful change reloads
 * the list; failures are published as events by exception type rather than thrown.
 */
namespace TalteLio.ModuleMain.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using ActiproSoftware.Windows.Controls.Docking;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;

    using TalteLio.Domain.Model;
    using TalteLio.Infrastructure;
    using TalteLio.Contracts;

    public class RequirementsViewModel : DockingItemViewModelBase
    {
        #region Fields

        /// <summary>
        /// Used both to receive change events and to publish status, notifications and exceptions
        /// to the rest of the application.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        
        private ObservableCollection<Requirement> _modelRequirements;
        private ObservableCollection<Context> _modelContexts;
        /// <summary>
        /// Holds the proxy's contexts plus a leading "--" entry created without setting a
        /// ContextId; a filter whose ContextId is Guid.Empty shows every requirement.
        /// </summary>
        private ObservableCollection<Context> _modelContextFilters;
        private Context _selectedContextFilter;

        /// <summary>
        /// Backing field of SelectedRequirement; CanSave and DeleteRequirement read it directly,
        /// which gives the same value as the getter.
        /// </summary>
        private Requirement selectedRequirement;
      
        #endregion

        #region Constructors

        public RequirementsViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // The commands must exist before Initialise runs, because the SelectedRequirement
            // setter calls RaiseCanExecuteChanged on SaveCommand, CancelCommand and
            // DeleteRequirementCommand.
            SaveCommand = new DelegateCommand(Save, CanSave);
            CloseCommand = new DelegateCommand(Close, CanClose);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            CreateRequirementCommand = new DelegateCommand(CreateRequirement, CanCreateRequirement);
            DeleteRequirementCommand = new DelegateCommand(DeleteRequirement, CanDeleteRequirement);

            // Both handlers ignore the string message they receive; only the fact that the event
            // fired matters.
            _eventAggregator.GetEvent<MainModule.RequirementsChangedEvent>().Subscribe(RefreshRequirements);
            _eventAggregator.GetEvent<MainModule.ContextsChangedEvent>().Subscribe(RefreshContexts);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish(Status.Ready);

            // Loads contexts, picks a filter and loads requirements, so the window has data as
            // soon as it is built.
            Initialise("");
        }

        #endregion

        #region Commands

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand CreateRequirementCommand { get; set; }
        public DelegateCommand DeleteRequirementCommand { get; set; }
        public DelegateCommand MoveCommand { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// RefreshContexts must run first: it builds ModelContextFilters, whose setter reselects
        /// the filter and so loads requirements. On a first load no filter was chosen before, so
        /// the setter usually finds no match and leaves the filter null; the block below then picks
        /// index 0, which is the "--" entry.
        /// </summary>
        private void Initialise(string message)
        {
           

            RefreshContexts("");
          
            if (SelectedContextFilter == null)
            {
                if(ModelContextFilters != null)
                { 
                    if (ModelContextFilters.Count > 0) { 
                      SelectedContextFilter = ModelContextFilters[0];
                    }
                }
            }

            RefreshRequirements("");

            if (ModelRequirements != null)
            { 
                if (ModelRequirements.Count > 0)
                {
                    SelectedRequirement = ModelRequirements[0];
                }
            }
        }

        /// <summary>
        /// Subscribed to RequirementsChangedEvent, so this also runs after Save publishes that
        /// event here. It reloads the requirements through SelectedContextFilter, so the chosen
        /// filter still applies.
        /// </summary>
        public void RefreshRequirements(string msg)
        {
            // Assigning the current value still runs the setter, which fetches from the proxy
            // again, replaces ModelRequirements with a new collection and selects its first item.
            SelectedContextFilter = SelectedContextFilter;

            if (ModelRequirements != null)
            {
                if (ModelRequirements.Count > 0)
                {
                    SelectedRequirement = ModelRequirements[0];
                }

            }

        }


        /// <summary>
        /// Save is enabled only when a requirement is selected, has unsaved changes and has no
        /// property errors.
        /// </summary>
        public bool CanSave()
        {
            if (SelectedRequirement != null)
            {
                return selectedRequirement.IsDirty && !SelectedRequirement.HasPropertyErrors;
            }
            
            return false;
        }

        public void Save()
        {
            
            Requirement model = null;
           

         
                
                // Set before the try block, so the busy state is entered even if the save then
                // fails.
                UIServices.SetBusyState();

                try
                {
                    // Persist Requirement information
                    model = SelectedRequirement;

                    // Note: Remove in-memory Requirement & replace with returned Requirement.
                    // The proxy returns the saved requirement as an instance of its own. It is
                    // saved first, so a failed save leaves the requirement and its edits in the
                    // list; the in-memory one is then removed so the list does not hold both.
                    var saved = _domainProxy.SaveRequirement(model);
                    // Remove compares by Equals; if model is not in the list it returns false and
                    // saved is still appended.
                    var resultRem = ModelRequirements.Remove(model);
                    ModelRequirements.Add(saved);

                    // Publishing runs RefreshRequirements here, which replaces ModelRequirements
                    // with a fresh load from the proxy and selects the first item. The message
                    // uses the name of the instance that was sent, not the returned one.
                    _eventAggregator.GetEvent<MainModule.RequirementsChangedEvent>().Publish(model.Name + " updated - valid");
                    _eventAggregator.GetEvent<NotificationEvent>().Publish("Requirement(s) saved");
                }
                catch (UserException ex)
                {
                    // Catches run from most to least specific, and none rethrows; if
                    // SaveRequirement threw, the list and selection are left as they were.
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

        private bool CanCreateRequirement()
        {
            return true;
        }

        /// <summary>
        /// The new requirement lives only in the current list until Save persists it; any reload
        /// from the proxy before then rebuilds the list without it. Setting IsUserDefinedType makes
        /// it deletable, and selecting it gives it the "Project" context if none is set.
        /// </summary>
        private void CreateRequirement()
        {
            var model = new Requirement();
            model.IsUserDefinedType = true;

            ModelRequirements.Add(model);
            SelectedRequirement = model;
        }

        /// <summary>
        /// Only requirements marked as user-defined can be deleted.
        /// </summary>
        public bool CanDeleteRequirement()
        {
            if (SelectedRequirement != null)
            {
                return SelectedRequirement.IsUserDefinedType;
            }
            return false;
        }

        public void DeleteRequirement()
        {
            MessageBoxResult result;
          
            string modelName = null;

            
            // Providing confirmation on destructive actions
            result = MessageBox.Show("Are you sure you want to delete requirement  " + SelectedRequirement.Name, "Delete Requirement(s)?", MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Any answer other than Yes leaves both the proxy and the list unchanged.
            if (result == MessageBoxResult.Yes)
            {
                
                UIServices.SetBusyState();

                try
                {
                    modelName = SelectedRequirement.Name;

                       var success = _domainProxy.DeleteRequirement(selectedRequirement.RequirementId);

                        // The requirement leaves the list only after the proxy call returns, so an
                        // exception from DeleteRequirement keeps it listed.
                        var resultRem = _modelRequirements.Remove(selectedRequirement);

                    // This reload through RefreshRequirements also moves the selection to the
                    // first remaining requirement.
                    _eventAggregator.GetEvent<MainModule.RequirementsChangedEvent>().Publish(modelName + " deleted");
                    _eventAggregator.GetEvent<NotificationEvent>().Publish("Requirement(s) deleted");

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
        }
        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Cancel is enabled while the selected requirement has unsaved changes, even if it also
        /// has errors.
        /// </summary>
        public bool CanCancel()
        {
            if (SelectedRequirement != null)
                return SelectedRequirement.IsDirty;

            return false;
        }


        /// <summary>
        /// Edits are not undone on the object itself: contexts and requirements are loaded again
        /// from the proxy and the first requirement is selected.
        /// </summary>
        private void Cancel()
        {
            Initialise("");
            _eventAggregator.GetEvent<StatusChangedEvent>().Publish(Status.Ready);
        }

        /// <summary>
        /// Assigning null stores it but raises no notification, so bindings keep showing the
        /// previous collection; ModelContexts below behaves the same way.
        /// </summary>
        public ObservableCollection<Requirement> ModelRequirements
        {
            get
            {

                return _modelRequirements;
            }
            set
            {
                _modelRequirements = value;

                if (_modelRequirements != null)
                    NotifyPropertyChanged("ModelRequirements");

            }
        }

        public ObservableCollection<Context> ModelContexts
        {
            get
            {

                return _modelContexts;
            }
            set
            {
                _modelContexts = value;

                if (_modelContexts != null)
                    NotifyPropertyChanged("ModelContexts");

            }
        }


     
        
        /// <summary>
        /// Example: a filter with ContextId X keeps only requirements whose ContextId is X; a null
        /// filter or one with Guid.Empty keeps them all. The setter then selects the first item, or
        /// null on an empty list, which also refreshes the command states.
        /// </summary>
        public Context SelectedContextFilter
        {
            get
            {

                return _selectedContextFilter;
            }
            set
            {
                _selectedContextFilter = value;

                if (_selectedContextFilter != null)
                {
                    if (_selectedContextFilter.ContextId != Guid.Empty)
                    { 
                        var requirements = GetRequirements();
                        // ToList runs the query at once, so a later change to
                        // _selectedContextFilter does not alter this collection.
                        ModelRequirements = new ObservableCollection<Requirement>(requirements.Where(x => x.ContextId == _selectedContextFilter.ContextId).ToList());
                    }
                    else
                        ModelRequirements = GetRequirements();
                }
                else
                {
                    ModelRequirements = GetRequirements();
                }

                //select 1st item in collection
                if (ModelRequirements.Count > 0)
                {
                    SelectedRequirement = ModelRequirements[0];
                }
                else
                {
                    SelectedRequirement = null;
                }

                NotifyPropertyChanged("SelectedContextFilter");
            }

          
        }

        /// <summary>
        /// Builds a new collection on each call, so every filter change costs a proxy round trip.
        /// </summary>
        private ObservableCollection<Requirement> GetRequirements()
        {
            return new ObservableCollection<Requirement>(_domainProxy.GetRequirements());
        }

        public void RefreshContexts(string msg)
        {
            // GetContexts is called twice, so ModelContexts and ModelContextFilters are separate
            // collections, and only the second receives the "--" entry.
            ModelContexts = new ObservableCollection<Context>(_domainProxy.GetContexts());

            ModelContextFilters = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // The entry is inserted after the ModelContextFilters setter has searched the list, so
            // that setter can never reselect it; Initialise handles this by choosing index 0 when
            // the filter ends up null.
            ModelContextFilters.Insert(0, new Context() { Name = "--" });

            if (SelectedRequirement != null)
            {
                if (SelectedRequirement.Context == null)
                {
                    // SingleOrDefault yields null when no context is named "Project" and throws
                    // InvalidOperationException when more than one is.
                    SelectedRequirement.Context = ModelContexts.Where(c => c.Name == "Project").SingleOrDefault<Context>();
                }
            }
        }

        /// <summary>
        /// The id of the previous filter is read before the collection is replaced, so a filter
        /// with the same ContextId stays selected after a refresh; if none matches, the filter
        /// becomes null and all requirements are shown.
        /// </summary>
        public ObservableCollection<Context> ModelContextFilters
        {
            get
            {

                return _modelContextFilters;
            }
            set
            {


                Guid selectedContextFilterId = Guid.Empty;

                if (SelectedContextFilter != null)
                    selectedContextFilterId = SelectedContextFilter.ContextId;

                _modelContextFilters = value;

                if (_modelContextFilters != null)
                {
                    NotifyPropertyChanged("ModelContextFilters");
                    SelectedContextFilter = _modelContextFilters.FirstOrDefault(x => x.ContextId == selectedContextFilterId);
                }
            }
        }


        public Requirement SelectedRequirement
        {
            get
            {

                return selectedRequirement;
            }
            set
            {
                if (selectedRequirement != null)
                    selectedRequirement.PropertyChanged -= Requirement_PropertyChanged;
                selectedRequirement = value;

                if (selectedRequirement != null)
                {
                
                    // Note: Set the context.
                    if (selectedRequirement.Context == null)
                    {
                        // Depends on ModelContexts having been loaded, which the constructor
                        // ensures by calling RefreshContexts before any requirement is selected.
                        // The assignment happens before the handler below is attached, so it
                        // raises no command refresh through that handler.
                        selectedRequirement.Context = ModelContexts.Where(c => c.Name == "Project").SingleOrDefault<Context>();
                    }

            
                    // Edits to the selected requirement re-evaluate Save and Cancel, since CanSave
                    // and CanCancel depend on IsDirty and HasPropertyErrors. The previous
                    // selection's handler was removed above.
                    selectedRequirement.PropertyChanged += Requirement_PropertyChanged;

                }

                NotifyPropertyChanged("SelectedRequirement");

                //trigger command event again
                SaveCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
                DeleteRequirementCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Runs on any property change of the selected requirement; Delete is re-evaluated only
        /// when the selection changes.
        /// </summary>
        void Requirement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //trigger command events again
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Every item is reported as Linked, whatever is passed in.
        /// </summary>
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Linked;
        }

        #endregion
    }
}
