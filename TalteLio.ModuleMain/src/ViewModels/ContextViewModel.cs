using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
    /// Lists the contexts, adds one by name, renames or describes and saves the selected one, and
    /// deletes it; the screens filtering by context follow its changes.
    /// </summary>
    public class ContextViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<Context> _modelContexts;
        private Context _selectedContext;
        private string _newContextName;

        #endregion

        #region Constructors

        public ContextViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // The commands must exist before Initialise runs, because setting SelectedContext
            // calls RaiseCanExecuteChanged on each of them.
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            SaveCommand = new DelegateCommand(Save, CanSave);
            CloseCommand = new DelegateCommand(Close, CanClose);
            CreateContextCommand = new DelegateCommand(CreateContext, CanCreateContext);
            DeleteContextCommand = new DelegateCommand(DeleteContext, CanDeleteContext);

            // The msg argument is not read; the empty string only fits the event handler's
            // signature.
            Initialise("");

            // CreateContext, Save and DeleteContext publish this event themselves, so every change
            // reloads the screen through Initialise.
            var contextsSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.ContextsChangedEvent>()
                .Subscribe(Initialise);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Displaying Contexts");
        }

        /// <summary>
        /// Reloads the contexts from the domain proxy and selects the first one, if there is one.
        /// </summary>
        private void Initialise(string msg)
        {
            // The collection is replaced rather than cleared, and the setter's notification
            // rebinds the list. An empty result gives an empty collection.
            ModelContexts = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // An empty list leaves nothing selected, which disables Save, Cancel and Delete.
            SelectedContext = ModelContexts.Count > 0 ? ModelContexts[0] : null;
        }

        #endregion

        #region Get & Set

        public ObservableCollection<Context> ModelContexts
        {
            get { return _modelContexts; }
            set
            {
                _modelContexts = value;
                // Assigning null stores it without notifying, so bindings keep showing the
                // previous list.
                if (_modelContexts != null)
                {
                    NotifyPropertyChanged("ModelContexts");
                }
            }
        }

        public Context SelectedContext
        {
            get { return _selectedContext; }
            set
            {
                _selectedContext = value;
                NotifyPropertyChanged("SelectedContext");

                // CreateContextCommand depends only on NewContextName, so it is not refreshed
                // here.
                SaveCommand.RaiseCanExecuteChanged();
                DeleteContextCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();

                // Edits on the selected context must re-evaluate CanSave.
                if (SelectedContext != null)
                    SelectedContext.PropertyChanged += Context_PropertyChanged;
            }
        }

        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a subscribed context, such as becoming dirty or gaining an
            // error, re-queries Save and Cancel.
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The name of the context CreateContext adds.
        /// </summary>
        public string NewContextName
        {
            get { return _newContextName; }
            set
            {
                _newContextName = value;
                NotifyPropertyChanged("NewContextName");
                CreateContextCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand CreateContextCommand { get; set; }
        public DelegateCommand DeleteContextCommand { get; set; }

        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Document;
        }

        #endregion

        #region Commands

        public bool CanCancel()
        {
            if (SelectedContext != null)
                return SelectedContext.IsDirty;
            return false;
        }

        public void Cancel()
        {
            UIServices.SetBusyState();
            // Cancel discards edits by reloading every context from the proxy, so the first
            // context ends up selected, not the one that was being edited.
            Initialise("");
        }

        public bool CanSave()
        {
            // Saving needs unsaved edits and no property errors; with nothing selected it is
            // false.
            if (SelectedContext != null)
                return SelectedContext.IsDirty && !SelectedContext.HasPropertyErrors;
            return false;
        }

        public void Save()
        {
            UIServices.SetBusyState();

            // UserException and DataLayerException are caught before the general Exception, so
            // each reaches its own event and no exception leaves the command.
            try
            {
                // The message names the context returned by the proxy, not the edited instance.
                var savedContext = _domainProxy.SaveContext(SelectedContext);
                _eventAggregator.GetEvent<MainModule.ContextsChangedEvent>().Publish("The Context " + savedContext.Name + " has been saved.");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Save Complete");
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

        private bool CanCreateContext()
        {
            // Null, empty or whitespace-only names keep Create disabled.
            return !string.IsNullOrWhiteSpace(NewContextName);
        }

        /// <summary>
        /// The server creates the context at once; the name box is then cleared.
        /// </summary>
        private void CreateContext()
        {
            UIServices.SetBusyState();

            try
            {
                var context = _domainProxy.CreateContext(NewContextName);
                // The name is cleared only after the server call succeeds, so a failed create
                // keeps the typed name. Clearing it also disables CreateContextCommand through the
                // setter.
                NewContextName = null;
                _eventAggregator.GetEvent<MainModule.ContextsChangedEvent>().Publish("The Context " + context.Name + " has been created.");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Save Complete");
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

        public bool CanDeleteContext()
        {
            return SelectedContext != null;
        }

        public void DeleteContext()
        {
            // SelectedContext.Name is read without a null check; the command is enabled only while
            // CanDeleteContext sees a selection.
            MessageBoxResult messageBoxResult = MessageBox.Show("Confirm Delete " + SelectedContext.Name,
                "Delete Context Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Any answer other than Yes leaves the context untouched.
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                UIServices.SetBusyState();

                try
                {
                    // The name is read before the delete, so the message does not depend on
                    // SelectedContext once the proxy has removed the context.
                    var contextName = SelectedContext.Name;
                    var deleted = _domainProxy.DeleteContext(SelectedContext.ContextId);
                    _eventAggregator.GetEvent<MainModule.ContextsChangedEvent>().Publish("The Context " + contextName + " has been deleted.");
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
    }
}
