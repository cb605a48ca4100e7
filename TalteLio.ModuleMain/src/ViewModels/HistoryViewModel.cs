using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActiproSoftware.Windows.Controls.Docking;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace TalteLio.ModuleMain.ViewModels
{
    /// <summary>
    /// Shows the published versions of the entity or the mapping document chosen last: each
    /// version's number, name and description, document type and file, and when it was published.
    /// </summary>
    public class HistoryViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<Entity> _modelEntities;
        private ObservableCollection<MappingDocument> _modelMappingDocuments;
        private ObservableCollection<IPublishedItem> _modelHistory;
        private Entity _selectedEntity;
        private MappingDocument _selectedMappingDocument;

        #endregion

        #region Constructors

        public HistoryViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            CloseCommand = new DelegateCommand(Close, CanClose);

            // Initialise runs once here so the lists are filled before any change event arrives.
            // Its message argument is never read, so the empty string has no meaning.
            Initialise("");

            // Either event reloads both lists and drops the current selection and the history
            // shown, whichever of the two changed.
            var entitiesSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.EntitiesChangedEvent>()
                .Subscribe(Initialise);
            var mappingDocumentsSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.MappingDocumentsChangedEvent>()
                .Subscribe(Initialise);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Displaying History");
        }

        /// <summary>
        /// Reloads the entities and mapping documents to choose from; the history shown is cleared.
        /// </summary>
        private void Initialise(string msg)
        {
            // Clearing the selections with null runs no history query, because both setters query
            // only for a non-null value.
            SelectedEntity = null;
            SelectedMappingDocument = null;
            ModelHistory = new ObservableCollection<IPublishedItem>();
            ModelEntities = new ObservableCollection<Entity>(_domainProxy.GetEntities());
            ModelMappingDocuments = new ObservableCollection<MappingDocument>(_domainProxy.GetMappingDocuments());
        }

        #endregion

        #region Get & Set

        public ObservableCollection<Entity> ModelEntities
        {
            get { return _modelEntities; }
            set
            {
                _modelEntities = value;
                if (_modelEntities != null)
                {
                    NotifyPropertyChanged("ModelEntities");
                }
            }
        }

        public ObservableCollection<MappingDocument> ModelMappingDocuments
        {
            get { return _modelMappingDocuments; }
            set
            {
                _modelMappingDocuments = value;
                if (_modelMappingDocuments != null)
                {
                    NotifyPropertyChanged("ModelMappingDocuments");
                }
            }
        }

        public ObservableCollection<IPublishedItem> ModelHistory
        {
            get { return _modelHistory; }
            set
            {
                // A null value is stored without notifying the view, so the view may still show
                // the previous list.
                _modelHistory = value;
                if (_modelHistory != null)
                {
                    NotifyPropertyChanged("ModelHistory");
                }
            }
        }

        /// <summary>
        /// Choosing an entity shows its history and clears the mapping document choice.
        /// </summary>
        public Entity SelectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                _selectedEntity = value;
                NotifyPropertyChanged("SelectedEntity");
                if (_selectedEntity != null)
                {
                    // Clearing the other choice with null cannot call back into this setter, so
                    // the two setters never loop. The query then runs last, for this entity.
                    SelectedMappingDocument = null;
                    // The lambda reads _selectedEntity when RefreshHistory calls it, which happens
                    // before this setter returns.
                    RefreshHistory(() => _domainProxy.GetPublishedEntityHistory(_selectedEntity.EntityId));
                }
            }
        }

        /// <summary>
        /// Choosing a mapping document shows its history and clears the entity choice.
        /// </summary>
        public MappingDocument SelectedMappingDocument
        {
            get { return _selectedMappingDocument; }
            set
            {
                _selectedMappingDocument = value;
                NotifyPropertyChanged("SelectedMappingDocument");
                if (_selectedMappingDocument != null)
                {
                    SelectedEntity = null;
                    RefreshHistory(() => _domainProxy.GetPublishedDocumentHistory(_selectedMappingDocument.MappingDocumentId));
                }
            }
        }

        public DelegateCommand CloseCommand { get; set; }

        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Document;
        }

        #endregion

        #region Commands

        public bool CanClose()
        {
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Failures are published as events instead of thrown, so a selection setter never throws.
        /// When the query fails, ModelHistory keeps the list shown before.
        /// </summary>
        private void RefreshHistory(Func<List<IPublishedItem>> getHistory)
        {
            UIServices.SetBusyState();

            try
            {
                // A null result makes the ObservableCollection constructor throw
                // ArgumentNullException, which reaches the general ExceptionEvent.
                ModelHistory = new ObservableCollection<IPublishedItem>(getHistory());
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

        #endregion
    }
}
