/*
 * Edits which requirements belong to one mapping document, shown in a docked document window. The
 * constructor builds five commands and subscribes to two change events, then Initialise loads the
 * document through the domain proxy, selects its first entry and fills the list of requirements to
 * choose from. Selecting a document requirement copies its requirement into SelectedRequirement,
 * and choosing a requirement writes it back onto the selected entry. Edits stay on the loaded
 * document object until Save hands it to the proxy, or Cancel reloads it from the proxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using ActiproSoftware.Windows.Controls.Docking;

namespace TalteLio.ModuleMain.ViewModels
{
    public class MappingRequirementsViewModel : DockingItemViewModelBase
    {
        #region Fields

        private MappingDocument _mappingDocument;
        private Requirement _selectedRequirement;
        private MappingDocumentRequirement _selectedDocumentRequirement;
        /// <summary>
        /// Collects entries taken off the document by RemoveRequirement; Initialise replaces it
        /// with an empty list on every load, save and cancel.
        /// </summary>
        private List<MappingDocumentRequirement> _deletedRequirements;
        /// <summary>
        /// Replaced as a whole on each refresh, never edited item by item.
        /// </summary>
        private ObservableCollection<Requirement> _selectableRequirements;

        /// <summary>
        /// A local reference to the event aggregator
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        
        #endregion

        #region ViewModel Ctor + Initialisation
        
        /// <summary>
        /// The commands must be created before Initialise runs, because setting
        /// SelectedDocumentRequirement there calls RemoveCommand.RaiseCanExecuteChanged and would
        /// hit a null RemoveCommand otherwise.
        /// </summary>
        public MappingRequirementsViewModel(IEventAggregator eventAggregator, Guid mappingDocumentId, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            SaveCommand = new DelegateCommand(Save, CanSave);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            CloseCommand = new DelegateCommand(Close, CanClose);
            AddCommand = new DelegateCommand(AddRequirement, CanAddRequirement);
            RemoveCommand = new DelegateCommand(RemoveRequirement, CanRemoveRequirement);

            // Both events share one handler, which ignores the message and reloads the full
            // requirement list from the proxy.
            _eventAggregator.GetEvent<MainModule.RequirementsChangedEvent>().Subscribe(RefreshRequirements);
            var subToken=_eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Subscribe(RefreshRequirements);

            Initialise(mappingDocumentId);
        }
        private void Initialise(Guid mappingDocumentId)
        {
            // The proxy must return a document here, since the next line reads its Name and the
            // setter skips notification for null.
            MappingDocument = _domainProxy.GetMappingDocument(mappingDocumentId);

            Title = _mappingDocument.Name + " - Requirements";

            _deletedRequirements = new List<MappingDocumentRequirement>();
            // When the document has no requirements, nothing stays selected.
            SelectedDocumentRequirement = null;
            // With three entries the first one, index 0, is selected; with none, or with no list
            // at all, the selection stays null and RemoveCommand stays disabled.
            if (MappingDocument.Requirements != null)
            {
                var totalCount = MappingDocument.Requirements.Count;
                if (totalCount > 0)
                {
                    //select the first fetched record
                    SelectedDocumentRequirement = MappingDocument.Requirements[0];
                }
            }

            // The empty string only satisfies the handler's signature; the message is not read.
            RefreshRequirements("");
            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Select a mapping document requirement from the list provided.");
        }

        private void RefreshRequirements(string msg)
        {
            SelectableRequirements = new ObservableCollection<Requirement>(_domainProxy.GetRequirements());
        }
        
        #endregion

        #region DockingItemViewModelBase Members

        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            // Tells the docking host to open this view as a document window for every item.
            return DockingWindowItemType.DocumentWindow;
        }

        #endregion 

        #region Properties

        public MappingDocument MappingDocument
        {
            get { return _mappingDocument; }
            set
            {
                _mappingDocument = value;
                if (_mappingDocument != null) NotifyPropertyChanged("MappingDocument");
            }
        } 

        #endregion

        #region Commands

        public DelegateCommand SaveCommand { get; set; }

        /// <summary>
        /// Always true, so saving is always enabled, even with no changes.
        /// </summary>
        private bool CanSave()
        {
            return true;
        }

        private void Save()
        {
            // The id is kept before saving and used for the final reload after the notifications
            // are published.
            Guid savedSelectedMappingDocumentId=Guid.Empty;
            try
            {
                UIServices.SetBusyState();
                savedSelectedMappingDocumentId = _mappingDocument.MappingDocumentId;
                //save edits to mapping document
                var saved = _domainProxy.SaveMappingDocument(_mappingDocument);
                //reset the view
                Initialise(_mappingDocument.MappingDocumentId);
                //notify other views needing to refresh their data source to reflect the edits
                _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Publish(Guid.Empty.ToString());
                // Publishing MappingDocumentsChangedEvent also reaches this view model's own
                // subscription, so the requirement list is reloaded as part of saving.
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Changes to mapping document saved.");
                Initialise(savedSelectedMappingDocumentId);
            }
            catch (Exception ex)
            {
                // Any failure in saving, reloading or publishing is reported through
                // ExceptionEvent and not rethrown, so the view stays open in whatever state it
                // reached.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        public DelegateCommand CancelCommand { get; set; }

        private bool CanCancel()
        {
            return true;
        }

        private void Cancel()
        {
            // Discard changes.
            Initialise(_mappingDocument.MappingDocumentId);
        }

        public DelegateCommand CloseCommand { get; set; }

        private bool CanClose()
        {
            return true;
        }

        public DelegateCommand AddCommand { get; set; }

        private bool CanAddRequirement()
        {
            return true;
        }

        public DelegateCommand RemoveCommand { get; set; }

        /// <summary>
        /// Enabled only while a document requirement is selected; the SelectedDocumentRequirement
        /// setter raises CanExecuteChanged so the command follows the selection.
        /// </summary>
        private bool CanRemoveRequirement()
        {
            if (SelectedDocumentRequirement != null)
            {
                return true;
            }
            return false;
        }

        private void AddRequirement()
        {
            // The new entry has IsNew set and no requirement yet; selecting it sets
            // SelectedRequirement to null, and the user's later pick from the list is written onto
            // it by the SelectedRequirement setter.
            MappingDocumentRequirement documentRequirement = null;
            //create new document requirement
            documentRequirement = new MappingDocumentRequirement
                                  {
                                      MappingDocument = MappingDocument,
                                      IsNew = true,
                                  };
            //add the new requirement
            MappingDocument.Requirements.Add(documentRequirement);
            SelectedDocumentRequirement = documentRequirement;
        }

        private void RemoveRequirement()
        {
            // The entry is removed from the document and remembered in the deleted list; clearing
            // the selection afterwards disables RemoveCommand until another entry is chosen.
            var documentRequirement = _selectedDocumentRequirement;
            var result = MappingDocument.Requirements.Remove(documentRequirement);
            _deletedRequirements.Add(documentRequirement);            
            SelectedDocumentRequirement = null;
        }
        #endregion

        #region Bindings

        public ObservableCollection<Requirement> SelectableRequirements
        {
            get { return _selectableRequirements; }
            set
            {
                _selectableRequirements = value;
                if(_selectableRequirements!=null) NotifyPropertyChanged("SelectableRequirements");
            }
        }
        
        public Requirement SelectedRequirement
        {
            get { return _selectedRequirement; }
            set
            {
                // A null choice still clears the selected entry's requirement but raises no
                // notification.
                _selectedRequirement = value;
                // The chosen requirement is written straight onto the selected document
                // requirement, when one is selected.
                if (SelectedDocumentRequirement != null)
                {
                    SelectedDocumentRequirement.Requirement = value;
                }
                if(_selectedRequirement!=null)
                {
                    NotifyPropertyChanged("SelectedRequirement");
                    NotifyPropertyChanged("SelectedRequirementDescription");
                }
            }
        }

        public MappingDocumentRequirement SelectedDocumentRequirement
        {
            get { return _selectedDocumentRequirement; }
            set
            {
                _selectedDocumentRequirement = value;
                // The requirement shown follows the selected document requirement, so a refreshed
                // requirement list cannot write an earlier choice onto this one.
                _selectedRequirement = value == null ? null : value.Requirement;
                // Every value, null too, raises notifications and re-evaluates RemoveCommand.
                NotifyPropertyChanged("SelectedDocumentRequirement");
                // IsDocumentRequirementSelected and SelectedRequirementDescription are computed
                // from the selection, so they are announced here by name whenever it changes.
                NotifyPropertyChanged("IsDocumentRequirementSelected");
                NotifyPropertyChanged("SelectedRequirement");
                NotifyPropertyChanged("SelectedRequirementDescription");
                RemoveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Text property for SelectedRequirement.Description that is independent of Who creates the datamodel
        /// </summary>
        public string SelectedRequirementDescription
        {
            get
            {
                // Null when no requirement is chosen, for example right after AddRequirement
                // selects a new empty entry.
                string desc = null;
                if (SelectedRequirement != null)
                {
                    desc = SelectedRequirement.Description;
                }
                return desc;
            }
        }

        /// <summary>
        /// Property that can be used to check that the document requirement has been selected so that the 
        /// description of the attreibute will be enabled
        /// </summary>
        public bool IsDocumentRequirementSelected
        {
            get
            {
                // True exactly when an entry is selected; after RemoveRequirement it turns false.
                return SelectedDocumentRequirement == null ? false : true;
            }
        }

        #endregion
    }
}
