using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ActiproSoftware.Windows.Controls.Docking;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using TalteLio.Services.Publishers;

namespace TalteLio.ModuleMain.ViewModels
{
    /// <summary>
    /// Viewmodel for publishing a classentity to Microsoft Office.
    /// </summary>
    public partial class PublishEntityViewModel : DockingItemViewModelBase
    {
        #region Fields

        IEventAggregator _eventAggregator;
        readonly IDomainProxy _domainProxy;

        Entity _selectedEntity;
        Context _selectedContextFilter;
        bool _doIncludeChildObjects;

        PublishedEntity _publishEntity;

        ObservableCollection<Context> _modelContexts;
        ObservableCollection<Entity> _modelEntities;
        ObservableCollection<Context> _modelContextFilters;
        ObservableCollection<DocumentType> _modelDocumentTypes;
        ObservableCollection<IPublishedItem> _publishedEntityHistory;
        #endregion Fields
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the PublishEntityViewModel class.
        /// </summary>
        public PublishEntityViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            this.PublishCommand = new DelegateCommand(Publish, CanPublish);
            this.DraftCommand = new DelegateCommand(Draft, CanDraft);
            this.CloseCommand = new DelegateCommand(Close, CanClose);
            this.SelectFilenameCommand = new DelegateCommand(SelectFilename, CanSelectFilename);

            Initialise();

            // The status prompt is sent after Initialise, so loading errors published there come
            // first.
            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Select a entity to publish ...");
        }

        #endregion Constructor
        #region  Commands
        /// <summary>
        /// Gets or sets the command to use to publish
        /// </summary>
        public DelegateCommand PublishCommand { get; set; }
        public DelegateCommand DraftCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand SelectFilenameCommand { get; set; }
        void Initialise()
        {
            _publishEntity = new PublishedEntity();
            // CanDraft and CanPublish read DocumentFileName and VersionName on this object, so any
            // property change re-queries both commands.
            _publishEntity.PropertyChanged += PublishEntity_PropertyChanged;
            // Both events run Initialise(string), which reloads contexts, entities and document
            // types. The parameterless overload is called only from the constructor, so each
            // subscription is made once.
            _eventAggregator.GetEvent<MainModule.ContextsChangedEvent>().Subscribe(Initialise);

            var openFilterEntitySubscription = _eventAggregator.GetEvent<MainModule.EntitiesChangedEvent>()
            .Subscribe(Initialise);

            Initialise("");

        }
        void Initialise(String msg)
        {
            RefreshContexts("");
            // An existing filter is kept, because RefreshContexts has already restored it by id.
            if (SelectedContextFilter == null)
            {

                if (ModelContextFilters != null)
                {
                    if (ModelContextFilters.Count > 1)
                    {
                        // With the no-filter entry inserted at index 1, this default picks "= No
                        // Filter =" whenever no filter was restored. With zero stored contexts it is
                        // the only entry, and no filter stays selected.
                        SelectedContextFilter = ModelContextFilters[1];

                    }
                }
            }
            RefreshEntities("");
            RefreshDocumentTypes("");
        }
        void PublishEntity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DraftCommand.RaiseCanExecuteChanged();
            PublishCommand.RaiseCanExecuteChanged();
        }
        void RefreshEntities(string msg)
        {
            // A filter with an empty ContextId lists all entities, the same as no filter.
            if (SelectedContextFilter != null && SelectedContextFilter.ContextId != Guid.Empty)
            {
                var modelEntities = this.GetEntityList();
                // Only entities whose ContextId equals the selected filter are kept, from the
                // root-only or full list given by GetEntityList.
                ModelEntities = new ObservableCollection<Entity>(modelEntities.Where(x => x.ContextId == _selectedContextFilter.ContextId).ToList());
            }
            else
            {
                ModelEntities = this.GetEntityList();
            }
        }
        void RefreshContexts(string msg)
        {
            ModelContexts = this.GetContextList();

            ModelContextFilters = GetContextList();//Filters must control instantiation not property.
            // The no-filter entry sits second, or first when no context is stored, since Insert
            // throws when the index is past Count. The setter above has already tried to restore
            // the old selection before it was added.
            ModelContextFilters.Insert(Math.Min(1, ModelContextFilters.Count), new Context() { Name = "= No Filter =" });
        }
        void RefreshDocumentTypes(string msg)
        {
            try
            {
                this.ModelDocumentTypes = new ObservableCollection<DocumentType>(_domainProxy.GetDocumentTypes());
                if (ModelDocumentTypes != null)
                {
                    if (ModelDocumentTypes.Count > 0 && PublishEntity.DocumentType == null)
                    {
                        // When no type is chosen yet, the second is chosen, or the first when it is
                        // the only one. This runs on every contexts or entities change event, and a
                        // type already chosen is kept.
                        PublishEntity.DocumentType = ModelDocumentTypes[Math.Min(1, ModelDocumentTypes.Count - 1)];
                    }
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return;
            }
        }
        void RefreshPublishHistory()
        {
            try
            {
                if (SelectedEntity != null)
                {
                    this.PublishedEntityHistory = new ObservableCollection<IPublishedItem>(_domainProxy.GetPublishedEntityHistory(_selectedEntity.EntityId));
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return;
            }
        }
        /// <summary>
        /// modelDocumentType
        /// An observablecollection of DocumentTypes to be bound to the view
        /// </summary>
        public ObservableCollection<DocumentType> ModelDocumentTypes
        {
            get { return _modelDocumentTypes; }
            // A null collection is stored but raises no change notification, so the view keeps
            // showing the previous list.
            set
            {
                _modelDocumentTypes = value;
                if (_modelDocumentTypes != null)
                {
                    this.NotifyPropertyChanged("ModelDocumentTypes");
                }
            }
        }
        /// <summary>
        /// modelContext
        /// An observablecollection of Contexts to be bound to the view
        /// </summary>
        public ObservableCollection<Context> ModelContexts
        {
            get { return _modelContexts; }
            set
            {
                _modelContexts = value;
                if (_modelContexts != null)
                {
                    this.NotifyPropertyChanged("ModelContexts");
                }
            }
        }
        /// <summary>
        /// An observablecollection of Contexts used to filter the Entities combobox; keeps the selected filter when replaced.
        /// </summary>
        public ObservableCollection<Context> ModelContextFilters
        {
            get { return _modelContextFilters; }
            set
            {
                // Guid.Empty records that no filter was selected before the list is replaced.
                Guid selectedContextFilterId = Guid.Empty;
                if (SelectedContextFilter != null)
                {

                    selectedContextFilterId = SelectedContextFilter.ContextId;
                }
                _modelContextFilters = value;
                if (_modelContextFilters != null)
                {
                    this.NotifyPropertyChanged("ModelContextFilters");
                    // The old selection is matched by ContextId in the new list. If it is gone,
                    // SelectedContextFilter becomes null, and that setter reloads ModelEntities
                    // with the unfiltered list.
                    SelectedContextFilter = _modelContextFilters.FirstOrDefault(x => x.ContextId == selectedContextFilterId);

                }
            }
        }
        /// <summary>
        /// An observablecollection of PublishedEntities to be bound to the view
        /// </summary>
        public ObservableCollection<IPublishedItem> PublishedEntityHistory
        {
            get { return _publishedEntityHistory; }
            set
            {
                _publishedEntityHistory = value;
                if (_publishedEntityHistory != null)
                {
                    this.NotifyPropertyChanged("PublishedEntityHistory");
                }
            }
        }
        /// <summary>
        /// Gets or sets the selected Entity
        /// </summary>
        public Entity SelectedEntity
        {
            get
            {
                return _selectedEntity;
            }
            set
            {
                // The busy cursor is set before the publish record and history are reloaded.
                UIServices.SetBusyState();

                _selectedEntity = value;
                // A null or empty-id selection leaves PublishEntity and its history as they were
                // for the previous entity.
                if (_selectedEntity != null)
                {
                    if (_selectedEntity.EntityId != Guid.Empty)
                    {
                        InitialisePublishEntity(_selectedEntity);
                    }
                }
                this.NotifyPropertyChanged("SelectedEntity");
                // Draft, Publish and SelectFilename all depend on the selection or on
                // PublishEntity, so each must re-query CanExecute.
                DraftCommand.RaiseCanExecuteChanged();
                PublishCommand.RaiseCanExecuteChanged();
                SelectFilenameCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets or sets the selected Entity Context
        /// </summary>
        public Context SelectedContextFilter
        {
            get
            {
                return _selectedContextFilter;
            }
            set
            {

                this._selectedContextFilter = value;
                if (_selectedContextFilter != null)
                {
                    // Selecting a filter rebuilds ModelEntities straight away, so RefreshEntities
                    // and this setter must apply the same rule.
                    if (_selectedContextFilter.ContextId != Guid.Empty)
                    {
                        var modelEntities = this.GetEntityList();
                        ModelEntities = new ObservableCollection<Entity>(modelEntities.Where(x => x.ContextId == _selectedContextFilter.ContextId).ToList());
                    }
                    else
                    {
                        ModelEntities = this.GetEntityList();
                    }

                }
                else
                {
                    ModelEntities = this.GetEntityList();
                }
                this.NotifyPropertyChanged("SelectedContextFilter");
                // The entity list has changed, so the bound selection is re-read against the new
                // list.
                this.NotifyPropertyChanged("SelectedEntity");

            }
        }
        /// <summary>
        /// Get a reference to the PublishEntity
        /// </summary>
        public PublishedEntity PublishEntity
        {
            get
            {
                return _publishEntity;
            }
            set
            {
                _publishEntity = value;
                this.NotifyPropertyChanged("PublishEntity");
            }
        }
        void InitialisePublishEntity(Entity entity)
        {
            _publishEntity.EntityId = entity.EntityId;
            _publishEntity.ItemLastUpdated = entity.LastUpdated;
            // Clearing the version name means Publish stays disabled until a new name is typed for
            // this entity.
            _publishEntity.VersionName = string.Empty;
            _publishEntity.VersionDescription = string.Empty;
            RefreshPublishHistory();
        }
        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <returns>A value indicating whether the command can be executed.</returns>
        public bool CanDraft()
        {
            // A draft needs an entity and a target file but no version name.
            if (_publishEntity.EntityId != Guid.Empty)
            {

                return !string.IsNullOrEmpty(_publishEntity.DocumentFileName);

            }
            return false;
        }
        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Draft()
        {
            try
            {
                UIServices.SetBusyState();
                try
                {

                    var entity = _domainProxy.GetEntity(PublishEntity.EntityId);
                    var attributes = _domainProxy.GetEntityAttributesTree(PublishEntity.EntityId);
                    var history = _domainProxy.GetPublishedEntityHistory(PublishEntity.EntityId);
                    // Draft stores no version. This entry is appended only to the history list
                    // handed to the publisher.
                    history.Add(new PublishedEntity() { VersionDescription = "And can't be found for some reason . " });
                    // Excel needs an exact name match, while Word and DFDL match by prefix. The
                    // Word name is passed on to the publisher. A name matching none of them writes
                    // nothing and raises no notification.
                    if (PublishEntity.DocumentType.Name == "Microsoft Excel")

                    {
                        var publisher = new ExcelEntityPublisher(PublishEntity.DocumentFileName, entity, attributes, history);
                        publisher.PublishSpec();

                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Export completed");
                        // Excel output is opened through the static ExcelPublisher by file name,
                        // Word through the publisher instance, and DFDL output is not opened.
                        ExcelPublisher.OpenBook(PublishEntity.DocumentFileName);
                    }
                    else if (PublishEntity.DocumentType.Name.StartsWith("Microsoft Word"))
                    {
                        var publisher = new WordEntityPublisher(PublishEntity.DocumentFileName, entity, attributes, history);
                        publisher.PublishSpec(PublishEntity.DocumentType.Name);

                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Export completed");
                        publisher.OpenBook();
                    }
                    else if (PublishEntity.DocumentType.Name.StartsWith("DFDL DFDL"))
                    {
                        var publisher = new DfdlEntityPublisher(_domainProxy, PublishEntity.DocumentFileName, entity, attributes, history);
                        publisher.PublishSpec();

                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Export completed");
                    }

                }
                catch (UserException ex)
                {
                    _eventAggregator.GetEvent<UserExceptionEvent>().Publish(ex);
                    return;

                }
                catch (DataLayerException ex)
                {
                    string errorMsg = ex.ValidationError;
                    string excMsg = ex.InnerException.Message;
                    this._eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(ex);
                    return;

                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                    return;
                }
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <returns>A value indicating whether the command can be executed.</returns>
        public bool CanPublish()
        {
            // Publish also needs a version name, because a version is saved before the document is
            // written.
            if (_publishEntity.EntityId != Guid.Empty)
            {

                if (!string.IsNullOrEmpty(_publishEntity.DocumentFileName))
                {
                    return !string.IsNullOrEmpty(_publishEntity.VersionName);
                }
            }
            return false;
        }
        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Publish()
        {
            try
            {
                UIServices.SetBusyState();
                try
                {

                    var entity = _domainProxy.GetEntity(PublishEntity.EntityId);
                    var attributes = _domainProxy.GetEntityAttributesTree(PublishEntity.EntityId);
                    // The history is read after the save, so this read sees whatever the save
                    // stored. The working object is replaced with the one the proxy returned,
                    // which is then used for the document type and file name below and is the
                    // one the view and the commands follow from now on.
                    PublishEntity = _domainProxy.SavePublishVersion(_publishEntity);
                    _publishEntity.PropertyChanged += PublishEntity_PropertyChanged;
                    var history = _domainProxy.GetPublishedEntityHistory(PublishEntity.EntityId);
                    PublishedEntityHistory = new ObservableCollection<IPublishedItem>(history);
                    // Only Excel and Word are written here. For other types the version is still
                    // saved and the history still refreshed.
                    if (PublishEntity.DocumentType.Name == "Microsoft Excel")
                    {
                        var publisher = new ExcelEntityPublisher(PublishEntity.DocumentFileName, entity, attributes, history);
                        publisher.PublishSpec();

                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Export completed");
                        ExcelPublisher.OpenBook(PublishEntity.DocumentFileName);
                    }
                    else if (PublishEntity.DocumentType.Name.StartsWith("Microsoft Word"))
                    {
                        var publisher = new WordEntityPublisher(PublishEntity.DocumentFileName, entity, attributes, history);
                        publisher.PublishSpec(PublishEntity.DocumentType.Name);

                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Export completed");
                        publisher.OpenBook();
                    }

                }
                catch (UserException ex)
                {
                    _eventAggregator.GetEvent<UserExceptionEvent>().Publish(ex);
                    return;

                }
                catch (DataLayerException ex)
                {
                    string errorMsg = ex.ValidationError;
                    string excMsg = ex.InnerException.Message;
                    this._eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(ex);
                    return;

                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                    return;
                }
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <returns>A value indicating whether the command can be executed.</returns>
        public bool CanSelectFilename()
        {
            return SelectedEntity != null;
        }
        /// <summary>
        /// Asks where to write the document, with the extension of the selected document type.
        /// </summary>
        public void SelectFilename()
        {
            var extension = PublishEntity.DocumentType.FilenameExtension;
            var dialog = new SaveFileDialog
            {
                FileName = SelectedEntity.Name + extension,
                DefaultExt = extension,
                Filter = PublishEntity.DocumentType.Name + " (*" + extension + ")|*" + extension
            };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                PublishEntity.DocumentFileName = dialog.FileName;
                DraftCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets a list of Entities filtering by parent objects or all objects depending on include child objects property.
        /// </summary>
        /// <returns></returns>
        ObservableCollection<Entity> GetEntityList()
        {
            ObservableCollection<Entity> result;

            // When false, only root types are listed.
            if (_doIncludeChildObjects == true)
            {
                result = new ObservableCollection<Entity>(_domainProxy.GetEntities());

            }
            else
            {

                result = new ObservableCollection<Entity>(_domainProxy.GetEntities().Where(x => x.IsRootType));
            }
            return result;
        }
        /// <summary>
        /// Gets a list of Contexts.
        /// </summary>
        /// <returns></returns>
        ObservableCollection<Context> GetContextList()
        {
            return new ObservableCollection<Context>(_domainProxy.GetContexts());
        }
        /// <summary>
        /// Returns a collection of Entities
        /// </summary>
        public ObservableCollection<Entity> ModelEntities
        {
            get { return _modelEntities; }
            set
            {
                _modelEntities = value;
                if (_modelEntities != null)
                {
                    this.NotifyPropertyChanged("ModelEntities");
                }
            }
        }
        #endregion
        #region ICommandHandler Members
        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <returns>A value indicating whether the command can be executed.</returns>
        public bool CanClose()
        {
            return true;
        }

        #endregion
        #region IItemContainer Members
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            // The screen is hosted as an MDI document, not as a tool window.
            return DockingWindowItemType.MdiDocument;
        }
        #endregion IItemContainer Members
    }
}
