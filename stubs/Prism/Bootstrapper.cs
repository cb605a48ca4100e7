// Stand-in for Prism 4's bootstrappers (Microsoft.Practices.Prism.Bootstrapper and
// Microsoft.Practices.Prism.UnityExtensions.UnityBootstrapper) on Unity 5: sets up the container
// and the service locator, creates the shell and the regions named in it, then starts the shell
// and the modules.
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Microsoft.Practices.Prism
{
    public abstract class Bootstrapper
    {
        /// <summary>The shell CreateShell returned.</summary>
        protected DependencyObject Shell { get; set; }

        public abstract void Run();

        protected abstract DependencyObject CreateShell();

        /// <summary>Runs once the shell's regions exist.</summary>
        protected virtual void InitializeShell()
        {
        }

        /// <summary>Starts the modules; there is no module catalog, so a program that has modules
        /// overrides this.</summary>
        protected virtual void InitializeModules()
        {
        }

        /// <summary>Returns the adapter mappings; an override adds its own to them.</summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            return ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
        }

        /// <summary>Creates a region on each element of the tree that has a RegionManager.RegionName,
        /// through the adapter mapped to the element's type.</summary>
        protected static void CreateRegions(DependencyObject element, RegionAdapterMappings mappings, IRegionManager regionManager)
        {
            string regionName = RegionManager.GetRegionName(element);
            if (regionName != null)
                regionManager.Regions.Add(mappings.GetMapping(element.GetType()).Initialize(element, regionName));
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                var childElement = child as DependencyObject;
                if (childElement != null)
                    CreateRegions(childElement, mappings, regionManager);
            }
        }
    }
}

namespace Microsoft.Practices.Prism.UnityExtensions
{
    public abstract class UnityBootstrapper : Bootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        public override void Run()
        {
            Container = new UnityContainer();
            Container.RegisterSingleton<IEventAggregator, EventAggregator>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            Container.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            Container.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            Container.RegisterSingleton<RegionAdapterMappings>();
            var locator = new UnityServiceLocatorAdapter(Container);
            Container.RegisterInstance<IServiceLocator>(locator);
            ServiceLocator.SetLocatorProvider(() => locator);

            RegionAdapterMappings mappings = ConfigureRegionAdapterMappings();
            Shell = CreateShell();
            if (Shell != null)
            {
                CreateRegions(Shell, mappings, Container.Resolve<IRegionManager>());
                InitializeShell();
            }
            InitializeModules();
        }
    }

    /// <summary>The service locator over a Unity container.</summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(System.Type serviceType, string key)
        {
            return _container.Resolve(serviceType, key);
        }

        protected override System.Collections.Generic.IEnumerable<object> DoGetAllInstances(System.Type serviceType)
        {
            return _container.ResolveAll(serviceType);
        }
    }
}
