using System;
using System.Reflection;
using ActiproSoftware.Windows.Controls.Docking;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace TalteLio.ModuleMain.ViewModels
{
    /// <summary>
    /// Shows the product, version and copyright this module's assembly carries.
    /// </summary>
    public class AboutViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Constructors

        public AboutViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            CloseCommand = new DelegateCommand(Close, CanClose);

            var assembly = typeof(AboutViewModel).Assembly;
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            // The assembly name carries four version parts, so a version declared as 1.2 displays
            // as 1.2.0.0.
            Version = assembly.GetName().Version.ToString();
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;

            // Status is set to Ready while the model is still being constructed.
            _eventAggregator.GetEvent<StatusChangedEvent>().Publish(Status.Ready);
        }

        #endregion

        #region Get & Set

        public string Product { get; private set; }
        public string Version { get; private set; }
        public string Copyright { get; private set; }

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
    }
}
