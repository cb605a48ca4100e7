/*
 * View model for a docked search panel. It holds the search text, option flags and context filter
 * that the view binds to, turns them into a SearchRequest when Search runs, and shows the returned
 * SearchResponse list. Contexts are loaded from the domain proxy at construction and reloaded when
 * rules-changed or contexts-changed events arrive. The filter list starts with an extra
 * blank-named Context, and after each reload the previous filter choice is restored by ContextId.
 * Selecting a result re-evaluates ViewCommand, and View publishes an event with the result's Id
 * for entity results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;

namespace TalteLio.ModuleMain.ViewModels
{
    public class SearchViewModel : DockingItemViewModelBase
    {
        #region Fields

        /// <summary>
        /// Used both to subscribe to the change events in the constructor and to publish status and
        /// display events.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<Context> _modelContexts;
        private ObservableCollection<Context> _modelContextFilters;
        private ObservableCollection<SearchResponse> _modelSearchResults;
        private Context _selectedContextFilter;
        private SearchResponse _selectedSearchResponse;

        private bool _doMatchWholeWordOnly;
        private bool _doMatchCase;
        private bool _doSearchAllProperties;
        private bool _doIncludeEntities;
        private bool _doIncludeAttributes;
        private bool _doIncludeRules;
        private bool _doIncludeRequirements;
        private bool _doIncludeMappingDocuments;

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises no change notification, so the value flows from the view into the
        /// model; assigning it from code will not update a bound view.
        /// </summary>
        private string _SearchString;
        public string SearchString
        {
            get { return _SearchString; }
            set { _SearchString = value; }
        }

        private DelegateCommand _CloseCommand;
        public DelegateCommand CloseCommand
        {
            get { return _CloseCommand; }
            set { _CloseCommand = value; }
        }

        private DelegateCommand _SearchCommand;
        public DelegateCommand SearchCommand
        {
            get { return _SearchCommand; }
            set { _SearchCommand = value; }
        }

        private DelegateCommand _ViewCommand;
        public DelegateCommand ViewCommand
        {
            get { return _ViewCommand; }
            set { _ViewCommand = value; }
        }

        #endregion

        #region Constructor

        public SearchViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // The commands must exist before any selection is made, because the
            // SelectedSearchResponse setter calls ViewCommand.RaiseCanExecuteChanged.
            CloseCommand = new DelegateCommand(Close, CanClose);
            SearchCommand = new DelegateCommand(Search, CanSearch);
            ViewCommand = new DelegateCommand(View, CanView);

            // Loads both context lists and picks a default filter before the view first binds.
            Initialise("");

            //subscribe to the rules changed event
            SubscriptionToken rulesChangedToken = _eventAggregator.GetEvent<MainModule.RulesChangedEvent>().Subscribe(Initialise);

            //subscribe to the contexts changed event
            SubscriptionToken contextsChangedToken = _eventAggregator.GetEvent<MainModule.ContextsChangedEvent>().Subscribe(RefreshContexts);

            // Publishes an empty status text.
            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("");
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// The string parameter matches the payload of the subscribed events and is not read.
        /// </summary>
        private void Initialise(string msg)
        {
            RefreshContexts("");

            // A default is chosen only when the reload could not restore an earlier filter. Index
            // 0 is the blank entry added in RefreshContexts, so Count > 1 means at least one real
            // context exists. For example, proxy contexts [A, B] give filters [blank, A, B], and A
            // is selected.
            if (SelectedContextFilter == null)
            {
                if (ModelContextFilters != null)
                {
                    if (ModelContextFilters.Count > 1)
                    {
                        SelectedContextFilter = ModelContextFilters[1];
                    }
                }
            }
        }

        public void RefreshContexts(string msg)
        {
            // Each collection is built from its own GetContexts call. The ObservableCollection
            // constructor copies the items, so inserting the blank entry into the filter list
            // leaves ModelContexts unchanged.
            ModelContexts = new ObservableCollection<Context>(_domainProxy.GetContexts());

            //  Update the context filter with all visible contexts

            ModelContextFilters = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // This blank entry sits at index 0, ahead of the proxy's contexts. The selection
            // defaults in Initialise depend on that position.
            ModelContextFilters.Insert(0, new Context() { Name = "" });

        }

        #endregion

        #region Actions

        public bool CanClose()
        {
            return true;
        }

        public bool CanSearch()
        {
            return true;
        }

        /// <summary>
        /// Perform the search using the seach string / search criteria.
        /// </summary>
        public void Search()
        {
            SearchRequest searchRequest = null;
            List<SearchResponse> searchResults = null;

            // A null filter gives a null ContextId through the null-conditional operator. Each
            // flag is copied as it stands at call time, so changing a flag later has no effect
            // until the next search.
            searchRequest = new SearchRequest()
            {
                SearchQuery = SearchString,
                ContextId = SelectedContextFilter?.ContextId,
                DoMatchWholeWordOnly = DoMatchWholeWordOnly,
                DoMatchCase = DoMatchCase,
                DoSearchAllProperties = DoSearchAllProperties,
                DoIncludeEntities = DoIncludeEntities,
                DoIncludeAttributes = DoIncludeAttributes,
                DoIncludeRules = DoIncludeRules,
                DoIncludeRequirements = DoIncludeRequirements,
                DoIncludeMappingDocuments = DoIncludeMappingDocuments
            };

            searchResults = _domainProxy.GetSearchResults(searchRequest);

            // Assigning a new collection raises the change notification so the bound list rebinds.
            // SelectedSearchResponse is not cleared here.
            ModelSearchResults = new ObservableCollection<SearchResponse>(searchResults);
        }

        public bool CanView()
        {
            // The command is enabled only while a result is selected. It is re-evaluated each time
            // that selection changes.
            return (SelectedSearchResponse == null ? false : true);
        }

        /// <summary>
        /// Displays the selected search result.
        /// </summary>
        public void View()
        {
            // Only the exact, case-sensitive type "Entity" is handled. Any other type falls
            // through the switch and nothing happens.
            switch (SelectedSearchResponse.Type)
            {
                case ("Entity"):
                    _eventAggregator.GetEvent<MainModule.DisplayEntityAttributesEvent>().Publish(SelectedSearchResponse.Id);
                    break;
            }
        }
        #endregion

        #region Binding Properties

        public ObservableCollection<Context> ModelContexts
        {
            get
            {
                return _modelContexts;
            }
            set
            {
                _modelContexts = value;
                // Notification is raised only for a non-null value. Setting null stores it without
                // telling the view.
                if (_modelContexts != null)
                {
                    NotifyPropertyChanged("ModelContexts");
                }
            }
        }

        public ObservableCollection<SearchResponse> ModelSearchResults
        {
            get
            {
                return _modelSearchResults;
            }
            set
            {
                _modelSearchResults = value;
                NotifyPropertyChanged("ModelSearchResults");
            }
        }

        public ObservableCollection<Context> ModelContextFilters
        {
            get
            {
                return _modelContextFilters;
            }
            set
            {
                // The id is captured before the list is replaced because the reloaded list holds
                // new Context instances. A reference match would then fail, so the selection is
                // matched by ContextId instead.
                Guid selectedContextFilterId = Guid.Empty;
                if (SelectedContextFilter != null)
                {
                    selectedContextFilterId = SelectedContextFilter.ContextId;
                }

                _modelContextFilters = value;
                if (_modelContextFilters != null)
                {
                    NotifyPropertyChanged("ModelContextFilters");

                    // For example, if B with id X was selected and the reload returns [blank, A,
                    // B'] where B'.ContextId is X, then B' becomes selected. If no entry matches,
                    // FirstOrDefault gives null and the filter is cleared. Initialise then picks
                    // index 1 again, but a contexts-changed refresh alone leaves the filter empty.
                    SelectedContextFilter = _modelContextFilters.FirstOrDefault(x => x.ContextId == selectedContextFilterId);
                }
            }
        }

        public Context SelectedContextFilter
        {
            get
            {
                return _selectedContextFilter;
            }
            set
            {
                _selectedContextFilter = value;
                // Notifies on every set, including null and the same value.
                NotifyPropertyChanged("SelectedContextFilter");
            }
        }

        /// <summary>
        /// The flags from here down are read only in Search, where they are copied into the
        /// SearchRequest.
        /// </summary>
        public bool DoMatchWholeWordOnly
        {
            get
            {
                return _doMatchWholeWordOnly;
            }
            set
            {
                _doMatchWholeWordOnly = value;
                NotifyPropertyChanged("DoMatchWholeWordOnly");
            }
        }

        public bool DoMatchCase
        {
            get
            {
                return _doMatchCase;
            }
            set
            {
                _doMatchCase = value;
                NotifyPropertyChanged("DoMatchCase");
            }
        }

        public bool DoSearchAllProperties
        {
            get
            {
                return _doSearchAllProperties;
            }
            set
            {
                _doSearchAllProperties = value;
                NotifyPropertyChanged("DoSearchAllProperties");
            }
        }

        public bool DoIncludeEntities
        {
            get
            {
                return _doIncludeEntities;
            }
            set
            {
                _doIncludeEntities = value;
                NotifyPropertyChanged("DoIncludeEntities");
            }
        }

        public bool DoIncludeAttributes
        {
            get
            {
                return _doIncludeAttributes;
            }
            set
            {
                _doIncludeAttributes = value;
                NotifyPropertyChanged("DoIncludeAttributes");
            }
        }

        public bool DoIncludeRules
        {
            get
            {
                return _doIncludeRules;
            }
            set
            {
                _doIncludeRules = value;
                NotifyPropertyChanged("DoIncludeRules");
            }
        }

        public bool DoIncludeRequirements
        {
            get
            {
                return _doIncludeRequirements;
            }
            set
            {
                _doIncludeRequirements = value;
                NotifyPropertyChanged("DoIncludeRequirements");
            }
        }

        public bool DoIncludeMappingDocuments
        {
            get
            {
                return _doIncludeMappingDocuments;
            }
            set
            {
                _doIncludeMappingDocuments = value;
                NotifyPropertyChanged("DoIncludeMappingDocuments");
            }
        }

        public SearchResponse SelectedSearchResponse
        {
            get
            {
                return _selectedSearchResponse;
            }
            set
            {
                _selectedSearchResponse = value;
                NotifyPropertyChanged("SelectedSearchResponse");
                // Keeps the View button's enabled state in step with the selection.
                ViewCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        public override ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType GetDockingWindowItemType(object item)
        {
            // The same item type is returned whatever item is passed in.
            return ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType.MenuTab;
        }
    }
}
