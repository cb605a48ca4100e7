using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// <summary>
    /// Lists the model's entities, filtered by context, by name and by the root and composable
    /// flags; opens the selected one in its own tab and deletes it.
    /// </summary>
    public class EntitiesViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<Entity> _modelEntities;
        private ObservableCollection<Context> _modelContextFilters;
        private Context _selectedContextFilter;
        private Entity _selectedEntity;
        private string _searchText;
        private bool _isRootOnly;
        private bool _isComposableOnly;

        #endregion

        #region Constructors

        public EntitiesViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // The commands must exist before Initialise, because RefreshEntities sets
            // SelectedEntity, which raises CanExecuteChanged on ViewCommand and
            // DeleteEntityCommand.
            ViewCommand = new DelegateCommand(View, CanView);
            DeleteEntityCommand = new DelegateCommand(DeleteEntity, CanDeleteEntity);
            CloseCommand = new DelegateCommand(Close, CanClose);

            // The first load runs before the subscriptions, so it comes only from here.
            Initialise("");

            // Imports, saves and deletes anywhere publish this event, so the list follows them.
            var entitiesSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.EntitiesChangedEvent>()
                .Subscribe(RefreshEntities);
            // A contexts change rebuilds the filter list and keeps the chosen context by
            // ContextId.
            var contextsSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.ContextsChangedEvent>()
                .Subscribe(RefreshContexts);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Displaying Entities");
        }

        private void Initialise(string msg)
        {
            // Setting the filters selects the "All" entry, which loads the entities.
            RefreshContexts("");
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

        public ObservableCollection<Context> ModelContextFilters
        {
            get { return _modelContextFilters; }
            set
            {
                // The current filter is reselected by ContextId in the new list.
                var selectedContextFilterId = Guid.Empty;
                if (SelectedContextFilter != null)
                    selectedContextFilterId = SelectedContextFilter.ContextId;

                _modelContextFilters = value;
                if (_modelContextFilters != null)
                {
                    NotifyPropertyChanged("ModelContextFilters");
                    // Assigning the filter runs its setter and reloads the entities. When the old
                    // context is gone, null is selected and entities of every context are shown.
                    SelectedContextFilter = _modelContextFilters.FirstOrDefault(x => x.ContextId == selectedContextFilterId);
                }
            }
        }

        public Context SelectedContextFilter
        {
            get { return _selectedContextFilter; }
            set
            {
                _selectedContextFilter = value;
                RefreshEntities("");
                NotifyPropertyChanged("SelectedContextFilter");
            }
        }

        /// <summary>
        /// Text the entity names must contain (any case); empty shows every name.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                // Every change of the text reloads from the proxy; nothing is cached between
                // refreshes.
                RefreshEntities("");
                NotifyPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Only the root entities (GetRootEntities).
        /// </summary>
        public bool IsRootOnly
        {
            get { return _isRootOnly; }
            set
            {
                _isRootOnly = value;
                RefreshEntities("");
                NotifyPropertyChanged("IsRootOnly");
            }
        }

        /// <summary>
        /// Only the entities that attributes can take as their type (GetEntityTypes).
        /// </summary>
        public bool IsComposableOnly
        {
            get { return _isComposableOnly; }
            set
            {
                _isComposableOnly = value;
                RefreshEntities("");
                NotifyPropertyChanged("IsComposableOnly");
            }
        }

        public Entity SelectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                _selectedEntity = value;
                NotifyPropertyChanged("SelectedEntity");

                ViewCommand.RaiseCanExecuteChanged();
                DeleteEntityCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand ViewCommand { get; set; }
        public DelegateCommand DeleteEntityCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// Opens as a document tab.
        /// </summary>
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Document;
        }

        #endregion

        #region Commands

        public bool CanView()
        {
            return SelectedEntity != null;
        }

        /// <summary>
        /// MainModule opens the entity's attributes in a new tab.
        /// </summary>
        public void View()
        {
            // SelectedEntity is non-null when this runs through ViewCommand, whose CanView
            // requires it.
            _eventAggregator.GetEvent<MainModule.DisplayEntityAttributesEvent>().Publish(SelectedEntity.EntityId);
        }

        public bool CanDeleteEntity()
        {
            return SelectedEntity != null;
        }

        public void DeleteEntity()
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Confirm Delete " + SelectedEntity.Name,
                "Delete Entity Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                UIServices.SetBusyState();

                try
                {
                    var entityName = SelectedEntity.Name;
                    var deleted = _domainProxy.DeleteEntity(SelectedEntity.EntityId);

                    // Every entity list, this one included, reloads on this event.
                    _eventAggregator.GetEvent<MainModule.EntitiesChangedEvent>().Publish("The Entity " + entityName + " has been deleted.");
                    _eventAggregator.GetEvent<NotificationEvent>().Publish("Delete Complete");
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

        #endregion

        #region Private Methods

        /// <summary>
        /// Reloads the entities from the domain proxy and applies the flags, the context and the
        /// text; the first one left is selected.
        /// </summary>
        public void RefreshEntities(string msg)
        {
            // Root-only asks the proxy for the root list instead of filtering the full one. The
            // other filters then narrow whichever list came back.
            List<Entity> entities = IsRootOnly ? _domainProxy.GetRootEntities() : _domainProxy.GetEntities();
            if (IsComposableOnly)
            {
                var entityTypes = _domainProxy.GetEntityTypes();
                // Contains compares with Entity's Equals, so an entity counts as composable only
                // when GetEntityTypes yields an equal instance.
                entities = entities.Where(x => entityTypes.Contains(x)).ToList();
            }
            // A null filter, or one with an empty ContextId, applies no context filter.
            if (SelectedContextFilter != null && SelectedContextFilter.ContextId != Guid.Empty)
                entities = entities.Where(x => x.ContextId == SelectedContextFilter.ContextId).ToList();
            if (!string.IsNullOrEmpty(SearchText))
                entities = entities.Where(x => x.Name != null && x.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            ModelEntities = new ObservableCollection<Entity>(entities);
            // An empty result leaves nothing selected, which disables View and Delete.
            SelectedEntity = ModelEntities.Count > 0 ? ModelEntities[0] : null;
        }

        public void RefreshContexts(string msg)
        {
            var contextFilters = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // The "All" entry (empty ContextId) shows the entities of every context.
            contextFilters.Insert(0, new Context() { Name = "All" });
            ModelContextFilters = contextFilters;
        }

        #endregion
    }
}
