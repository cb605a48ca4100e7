/*
 * Runs the Prism and Unity startup for the application. CreateShell registers one shared
 * IDomainProxy, built on a NativeClientAuthenticator, before it resolves Shell, because Shell's
 * constructor asks for that proxy. ConfigureRegionAdapterMappings lets DockSite and Ribbon
 * controls host Prism regions. InitializeShell makes the shell the main window and shows it.
 * InitializeModules then resolves MainModule and initializes it directly.
 */
using System.Windows;

using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Prism.Regions;
using TalteLio.Contracts;
using TalteLio.ModuleMain;
using TalteLio.Properties;
using TalteLio.Services;
using TalteLio.Utility;
using TalteLio.Infrastructure;

namespace TalteLio
{
    public class BootStrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            var proxy = new Proxy(new NativeClientAuthenticator());
            // Registered as an instance, so every later resolve of IDomainProxy, including the one
            // in InitializeModules, returns this same proxy.
            Container.RegisterInstance<IDomainProxy>(proxy);

            var shell = Container.Resolve<Shell>();
            
            return shell;
        }

        protected override void InitializeShell()
        {
            UIServices.SetBusyState();
            base.InitializeShell();
            // The cast holds because CreateShell returns a Shell, which is a RibbonWindow.
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = base.ConfigureRegionAdapterMappings();
            mappings.RegisterMapping(typeof(DockSite), Container.Resolve<DockSiteRegionAdapter>());
            // Without this mapping, a region declared on a Ribbon would have no adapter, and its
            // views could not become tabs.
            mappings.RegisterMapping(typeof(Ribbon), Container.Resolve<RibbonRegionAdapter>());   
            return mappings;
        }

        /// <summary>
        /// Defines available modules
        /// </summary>
        protected override void InitializeModules()
        {
            var main = Container.Resolve<MainModule>();

       
            Container.RegisterType<IAuthenticator, NativeClientAuthenticator>();

            var auth = Container.Resolve<NativeClientAuthenticator>();
            var proxy = Container.Resolve<IDomainProxy>();



            // MainModule is initialized here by a direct call after being resolved from the
            // container.
            main.Initialize();



        }
    }
}
