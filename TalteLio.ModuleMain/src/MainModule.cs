/*
 * Prism module for the main screen. Initialize registers the ribbon tab type in the container,
 * opens the entities view in the main region, then adds a ribbon tab to the ribbon region, passing
 * the module itself to the tab. Each Display, Import, Publish, DBConnections and About method
 * follows one pattern: set the busy state, build a new view model, give it an icon and sometimes a
 * title, add it to the main region and activate it. The constructor subscribes four of these
 * methods to Guid events, so other code can open views by publishing an id. Failures are logged
 * through Utility.LogError and then rethrown.
 */
using System;
using ActiproSoftware.Windows.Input;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Unity;
using TalteLio.Contracts;
using TalteLio.Infrastructure;
using TalteLio.ModuleMain.ViewModels;
using TalteLio.ModuleMain.Views;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.Modularity;


namespace TalteLio.ModuleMain
{
    /// <summary>
    /// Both regions named in RegionNames must be registered with the region manager before
    /// Initialize or any display method runs, because each one looks its region up by name.
    /// </summary>
    public class MainModule : IModule
    {
        private readonly IRegionViewRegistry _regionViewRegistry;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// The module subscribes on this aggregator, passes it to every view model it builds and
        /// exposes it through EventAggregator, so they all share one event channel.
        /// </summary>
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Passed to every view model except AboutViewModel.
        /// </summary>
        private IDomainProxy _domainProxy;

        #region Module Communication Events
        /// <summary>
        /// Nested event types, referenced from other code as MainModule.DisplayMappingsEvent and so
        /// on. The Guid events carry the id of the mapping document or entity to open.
        /// </summary>
        public class DisplayMappingsEvent : CompositePresentationEvent<Guid> { };
        public class DisplayMappingRequirementsEvent : CompositePresentationEvent<Guid> { };
        public class DisplayMappingImagesEvent : CompositePresentationEvent<Guid> { };
        public class DisplayEntityAttributesEvent : CompositePresentationEvent<Guid> { };
        /// <summary>
        /// This class neither subscribes to nor publishes these String events. They are only
        /// declared here as shared event types.
        /// </summary>
        public class RulesChangedEvent : CompositePresentationEvent<String> { };
        public class RequirementsChangedEvent : CompositePresentationEvent<String> { };
        public class EntitiesChangedEvent : CompositePresentationEvent<String> { };
        public class DataTypesChangedEvent : CompositePresentationEvent<String> { };
        public class ContextsChangedEvent : CompositePresentationEvent<String> { };
        public class MappingDocumentsChangedEvent : CompositePresentationEvent<String> { };
        public class DbConnectionsChangedEvent : CompositePresentationEvent<String> { };
        #endregion


        /// <summary>
        /// Prism's module loader is expected to construct the module and supply these services.
        /// Subscriptions are made here, not in Initialize, so the Guid events are handled as soon
        /// as the module exists.
        /// </summary>
        public MainModule(IRegionViewRegistry registry, IRegionManager regionManager,
                          IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            this._regionViewRegistry = registry;
            this._regionManager = regionManager;
            this._eventAggregator = eventAggregator;
            this._domainProxy = domainProxy;

            // These subscriptions use Prism's default options, so a handler runs on the publishing
            // thread. Every publish builds a fresh view: publishing DisplayMappingsEvent twice
            // with the same Guid g adds two separate MappingViewModel instances for g.
            _eventAggregator.GetEvent<DisplayMappingsEvent>().Subscribe(DisplayMappings);
            _eventAggregator.GetEvent<DisplayMappingRequirementsEvent>().Subscribe(DisplayMappingRequirements);
            _eventAggregator.GetEvent<DisplayMappingImagesEvent>().Subscribe(DisplayMappingImages);
            // DisplayEntityAttributesEvent is routed to DisplayAttributes, which shows an
            // EntityViewModel for the id.
            _eventAggregator.GetEvent<DisplayEntityAttributesEvent>().Subscribe(DisplayAttributes);
        }


        /// <summary>
        /// Order matters here. The entities view is added to the main region before the ribbon tab
        /// is created, and if any step throws, the rest is skipped and the exception propagates
        /// after logging.
        /// </summary>
        public void Initialize()
        {
            IUnityContainer container = null;
            IRegion ribbonregion = null;
            RibbonTab rt = null;
            try
            {
                // The container is fetched from the global service locator, not injected, so the
                // locator must be set up before Initialize is called.
                container = ServiceLocator.Current.GetInstance<IUnityContainer>();

                // Maps object to RibbonTab under the name "RibbonTab", so the container can
                // resolve the tab by that name as a plain object.
                container.RegisterType<object, RibbonTab>(typeof(RibbonTab).Name);

                // The entities view is the first view placed in the main region at startup.
                DisplayEntities();
                ribbonregion = _regionManager.Regions[RegionNames.RibbonRegion];
                // The tab is created directly, not resolved from the container, and gets this
                // module as its constructor argument.
                rt = new RibbonTab(this);
                IRegionManager ribbonrm = ribbonregion.Add(rt);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex);
                // A bare throw rethrows with the original stack trace, so the caller still sees
                // the failure after it is logged.
                throw;
            }
        }


        /// <summary>
        /// Gives code holding the module, such as the ribbon tab, the same aggregator the module
        /// subscribed on.
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get
            {
                try
                {
                    return _eventAggregator;
                }
                catch (Exception ex)
                {
                    Utility.LogError(ex, this);
                    throw;
                }
            }
        }



        /// <summary>
        /// Opens the entities list view. Initialize calls it, and it is also public, so further
        /// calls add more instances.
        /// </summary>
        public void DisplayEntities()
        {
            EntitiesViewModel evm = null;
            IRegion mainregion = null;

            try
            {
                // Set before the view model is built, so work done in its constructor happens
                // after the busy state is on.
                UIServices.SetBusyState();
                evm = new EntitiesViewModel(_eventAggregator, _domainProxy);
                // A pack URI pointing at an image resource in the application, used as the view's
                // icon.
                evm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                evm.Title = "Entities";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                // Add places the view model in the region. The region manager it returns is not
                // used further.
                IRegionManager evmrm = mainregion.Add(evm);
                // Activate makes the newly added view the region's active view, so the user sees
                // it at once.
                mainregion.Activate(evm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Builds an EntityViewModel for one entity, titled "Entity". It is not subscribed to any
        /// event in this class, unlike DisplayAttributes, which builds the same view model without
        /// a title.
        /// </summary>
        public void DisplayEntity(Guid entityId)
        {
            EntityViewModel evm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                evm = new EntityViewModel(_eventAggregator, entityId, _domainProxy);
                evm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                evm.Title = "Entity";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager evmrm = mainregion.Add(evm);
                mainregion.Activate(evm);
            }
            catch (Exception ex)
            {
                // The entity id is passed to the logger along with the module, so the failing id
                // is recorded.
                Utility.LogError(ex, this, entityId);
                throw;
            }
        }

        /// <summary>
        /// Opens the mapping documents list. Its view model takes no id.
        /// </summary>
        public void DisplayMappingDocuments()
        {
            MappingDocumentViewModel mdvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                mdvm = new MappingDocumentViewModel(_eventAggregator, _domainProxy);
                mdvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                mdvm.Title = "Mapping Documents";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager mdvmrm = mainregion.Add(mdvm);
                mainregion.Activate(mdvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }


        /// <summary>
        /// Handler for DisplayMappingsEvent. The published Guid is the mapping document id given to
        /// the view model.
        /// </summary>
        public void DisplayMappings(Guid mappingDocumentId)
        {
            MappingViewModel mvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                // No Title is assigned in this method, unlike the list views, so the title comes
                // only from whatever the view model sets itself.
                mvm = new MappingViewModel(_eventAggregator, mappingDocumentId, _domainProxy);
                mvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager mvmrm = mainregion.Add(mvm);
                mainregion.Activate(mvm);
            }
            catch (Exception ex)
            {
                // Logs the mapping document id with the error, then rethrows.
                Utility.LogError(ex, this, mappingDocumentId);
                throw;
            }
        }

        /// <summary>
        /// Handler for DisplayMappingRequirementsEvent. It follows the same steps as
        /// DisplayMappings, but builds a requirements view for the document.
        /// </summary>
        public void DisplayMappingRequirements(Guid mappingDocumentId)
        {
            MappingRequirementsViewModel mvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                mvm = new MappingRequirementsViewModel(_eventAggregator, mappingDocumentId, _domainProxy);
                mvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager mvmrm = mainregion.Add(mvm);
                mainregion.Activate(mvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this, mappingDocumentId);
                throw;
            }
        }

        /// <summary>
        /// Handler for DisplayMappingImagesEvent. It builds an image view for the given mapping
        /// document, with no title set here.
        /// </summary>
        public void DisplayMappingImages(Guid mappingDocumentId)
        {
            MappingImagesViewModel mivm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                mivm = new MappingImagesViewModel(_eventAggregator, mappingDocumentId, _domainProxy);
                mivm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager mvmrm = mainregion.Add(mivm);
                mainregion.Activate(mivm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this, mappingDocumentId);
                throw;
            }
        }

        /// <summary>
        /// Handler for DisplayEntityAttributesEvent. It shows an EntityViewModel for the entity id,
        /// with no title set here.
        /// </summary>
        public void DisplayAttributes(Guid entityId)
        {
            EntityViewModel evm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                evm = new EntityViewModel(_eventAggregator, entityId, _domainProxy);
                evm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager evmrm = mainregion.Add(evm);
                mainregion.Activate(evm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this, entityId);
                throw;
            }
        }

        /// <summary>
        /// Opens the rules view with the title "Rules".
        /// </summary>
        public void DisplayRules()
        {
            RuleViewModel rvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                rvm = new RuleViewModel(_eventAggregator, _domainProxy);
                rvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/GridTabGroup.png"));
                rvm.Title = "Rules";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager rvmrm = mainregion.Add(rvm);
                mainregion.Activate(rvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the contexts view. It uses the HyperlinkEdit.ico icon, not the grid image used by
        /// the entity and mapping views.
        /// </summary>
        public void DisplayContexts()
        {
            ContextViewModel cvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                cvm = new ContextViewModel(_eventAggregator, _domainProxy);
                cvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/HyperlinkEdit.ico"));
                cvm.Title = "Contexts";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager cvmrm = mainregion.Add(cvm);
                mainregion.Activate(cvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the search view, with the Find image as its icon.
        /// </summary>
        public void DisplaySearch()
        {
            SearchViewModel svm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                svm = new SearchViewModel(_eventAggregator, _domainProxy);
                svm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/Find.png"));
                svm.Title = "Search";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager svmrm = mainregion.Add(svm);
                mainregion.Activate(svm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the history view, using the DatabaseTable image, which ImportSchema also uses.
        /// </summary>
        public void DisplayHistory()
        {
            HistoryViewModel hmv = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                hmv = new HistoryViewModel(_eventAggregator, _domainProxy);
                hmv.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/DatabaseTable.png"));
                hmv.Title = "History";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager hmvmrm = mainregion.Add(hmv);
                mainregion.Activate(hmv);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the requirements list. It takes no id, unlike DisplayMappingRequirements, which is
        /// scoped to one mapping document.
        /// </summary>
        public void DisplayRequirements()
        {
            RequirementsViewModel rvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                rvm = new RequirementsViewModel(_eventAggregator, _domainProxy);
                rvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/HyperlinkEdit.ico"));
                rvm.Title = "Requirements";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager rvmrm = mainregion.Add(rvm);
                mainregion.Activate(rvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the data types view.
        /// </summary>
        public void DisplayDataTypes()
        {
            DataTypeViewModel dtvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                dtvm = new DataTypeViewModel(_eventAggregator, _domainProxy);
                dtvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/DataType2.png"));
                dtvm.Title = "Data Types";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager dtvmrm = mainregion.Add(dtvm);
                mainregion.Activate(dtvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }


        /// <summary>
        /// Opens the database import view in the main region. Like the display methods, it shows a
        /// view and imports nothing itself.
        /// </summary>
        public void ImportDatabase()
        {
            ImportDatabaseViewModel idvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                idvm = new ImportDatabaseViewModel(_eventAggregator, _domainProxy);
                idvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/DatabaseImport.png"));
                idvm.Title = "Import Database";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager idvmrm = mainregion.Add(idvm);
                mainregion.Activate(idvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the schema import view, titled "Import Schema".
        /// </summary>
        public void ImportSchema()
        {
            ImportSchemaViewModel isvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                isvm = new ImportSchemaViewModel(_eventAggregator, _domainProxy);
                isvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/DatabaseTable.png"));
                isvm.Title = "Import Schema";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager isvmrm = mainregion.Add(isvm);
                mainregion.Activate(isvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the view titled "REST Interface".
        /// </summary>
        public void TestRestInterface()
        {
            TestRestInterfaceViewModel tivm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                tivm = new TestRestInterfaceViewModel(_eventAggregator, _domainProxy);
                tivm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/AutoEvaluate.png"));
                tivm.Title = "REST Interface";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager tivmrm = mainregion.Add(tivm);
                mainregion.Activate(tivm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the entity publishing view, titled "Publish Entity".
        /// </summary>
        public void PublishEntity()
        {
            PublishEntityViewModel pivm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                pivm = new PublishEntityViewModel(_eventAggregator, _domainProxy);
                pivm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/LinkChain.png"));
                pivm.Title = "Publish Entity";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager pivmrm = mainregion.Add(pivm);
                mainregion.Activate(pivm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }


        /// <summary>
        /// Opens the general publishing view, titled "Publish", with the Export image as its icon.
        /// </summary>
        public void Publish()
        {
            PublishViewModel pvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                pvm = new PublishViewModel(_eventAggregator, _domainProxy);
                pvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/Export.png"));
                pvm.Title = "Publish";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager pvmrm = mainregion.Add(pvm);
                mainregion.Activate(pvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }


        /// <summary>
        /// Opens the database connections view, titled "Database Connections".
        /// </summary>
        public void DBConnections()
        {
            DBConnectionsViewModel dbvm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                dbvm = new DBConnectionsViewModel(_eventAggregator, _domainProxy);
                dbvm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/HyperlinkEdit.ico"));
                dbvm.Title = "Database Connections";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager dbvmrm = mainregion.Add(dbvm);
                mainregion.Activate(dbvm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }

        /// <summary>
        /// Opens the About view.
        /// </summary>
        public void About()
        {
            AboutViewModel avm = null;
            IRegion mainregion = null;

            try
            {
                UIServices.SetBusyState();
                // The only view model here built without the domain proxy. It receives just the
                // event aggregator.
                avm = new AboutViewModel(_eventAggregator);
                avm.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/HyperlinkEdit.ico"));
                avm.Title = "About";
                mainregion = _regionManager.Regions[RegionNames.MainRegion];
                IRegionManager avmrm = mainregion.Add(avm);
                mainregion.Activate(avm);
            }
            catch (Exception ex)
            {
                Utility.LogError(ex, this);
                throw;
            }
        }
    }
}
