/*
 * Main ribbon window of the application. The constructor reads the user from the domain proxy,
 * adds that user's name to the window's ApplicationName and subscribes to five event-aggregator
 * events. Each of the three exception events opens a modal dialog. StatusChanged puts text into
 * the status bar, and Notification shows the text in a modal dialog.
 */
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TalteLio.Contracts;
using System;
using TalteLio.Domain.Model;
using Microsoft.Practices.Prism.Events;
using TalteLio.Infrastructure;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Windows.Threading;
using TalteLio.ModuleMain;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Prism.Regions;
using System.Windows.Interop;

namespace TalteLio
{
    /// <summary>
    /// This RibbonWindow control serves as the host for the Main view.
    /// </summary>
    public partial class Shell : RibbonWindow
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private UserInfo _userInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Shell" /> class.
        /// </summary>
        public Shell(IEventAggregator eventAggregator, IDomainProxy webApiProxy)
        {
            InitializeComponent();

            // User must not be null here; if it is, the name formatting below throws.
            _userInfo = webApiProxy.User;
            _eventAggregator = eventAggregator;

            // These handlers run on the publishing thread, which is Prism's default when no thread
            // option is given.
            _eventAggregator.GetEvent<UserExceptionEvent>().Subscribe(UserExceptionOccurred);
            _eventAggregator.GetEvent<DataLayerExceptionEvent>().Subscribe(DataLayerExceptionOccurred);
            _eventAggregator.GetEvent<ExceptionEvent>().Subscribe(ExceptionOccurred);
            _eventAggregator.GetEvent<StatusChangedEvent>().Subscribe(StatusChanged);
            _eventAggregator.GetEvent<NotificationEvent>().Subscribe(Notification);
            // For example, an ApplicationName of "App" and a user with given name G and family
            // name F gives "App - (G F)".
            this.ApplicationName += $" - ({_userInfo.GivenName} {_userInfo.FamilyName})";
        }
        #endregion

        #region Properties

        public MainModule MainModule { get; set; }

        #endregion

        /// <summary>
        /// Exception event notification
        /// </summary>
        void ExceptionOccurred(Exception e)
        {
            ErrorDialog errorMessageDialog = new ErrorDialog(e);
            // ShowDialog blocks until the user closes the dialog, so the publisher waits too.
            errorMessageDialog.ShowDialog();
        }

        void UserExceptionOccurred(UserException e)
        {
            // User exceptions get the lighter NotificationDialog, while data-layer and general
            // exceptions get ErrorDialog.
            NotificationDialog errorMessageDialog = new NotificationDialog(e);
            errorMessageDialog.ShowDialog();
        }

        void DataLayerExceptionOccurred(DataLayerException e)
        {
            ErrorDialog errorMessageDialog = new ErrorDialog(e);
            errorMessageDialog.ShowDialog();
        }
        /// <summary>
        /// Status event notification
        /// </summary>
        void StatusChanged(string notification)
        {
            // The string becomes the status bar's DataContext, so any binding inside the status
            // bar that reads its DataContext shows the new text.
            this.StatusBar.DataContext = notification;
        }

        void Notification(string notification)
        {
            // Unlike StatusChanged, this blocks the publisher until the dialog is closed.
            StatusChangedDialog statusChangedDialog = new StatusChangedDialog(notification);
            statusChangedDialog.ShowDialog();
        }

    }
}
