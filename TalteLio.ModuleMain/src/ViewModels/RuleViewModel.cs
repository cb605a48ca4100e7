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
    /// Lists the business rules and edits the name, description, details and input parameters of
    /// the selected one; the mapping and search screens follow its changes.
    /// </summary>
    public class RuleViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<Rule> _modelRules;
        private Rule _selectedRule;

        #endregion

        #region Constructors

        public RuleViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // The commands must exist before Initialise runs, because setting SelectedRule calls
            // RaiseCanExecuteChanged on each of them.
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            SaveCommand = new DelegateCommand(Save, CanSave);
            CloseCommand = new DelegateCommand(Close, CanClose);
            CreateRuleCommand = new DelegateCommand(CreateRule, CanCreateRule);
            DeleteRuleCommand = new DelegateCommand(DeleteRule, CanDeleteRule);

            Initialise("");

            // Save and DeleteRule publish this event themselves, so every successful save or
            // delete reloads the screen through Initialise.
            var rulesSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.RulesChangedEvent>()
                .Subscribe(Initialise);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Displaying Rules");
        }

        /// <summary>
        /// Reloads the rules from the domain proxy and selects the first one, if there is one.
        /// </summary>
        private void Initialise(string msg)
        {
            ModelRules = new ObservableCollection<Rule>(_domainProxy.GetRules());
            SelectedRule = ModelRules.Count > 0 ? ModelRules[0] : null;
        }

        #endregion

        #region Get & Set

        public ObservableCollection<Rule> ModelRules
        {
            get { return _modelRules; }
            set
            {
                _modelRules = value;
                if (_modelRules != null)
                {
                    NotifyPropertyChanged("ModelRules");
                }
            }
        }

        public Rule SelectedRule
        {
            get { return _selectedRule; }
            set
            {
                _selectedRule = value;
                NotifyPropertyChanged("SelectedRule");

                SaveCommand.RaiseCanExecuteChanged();
                DeleteRuleCommand.RaiseCanExecuteChanged();
                CreateRuleCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();

                // Edits on the selected rule must re-evaluate CanSave.
                if (SelectedRule != null)
                    SelectedRule.PropertyChanged += Rule_PropertyChanged;
            }
        }

        private void Rule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand CreateRuleCommand { get; set; }
        public DelegateCommand DeleteRuleCommand { get; set; }

        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Document;
        }

        #endregion

        #region Commands

        public bool CanCancel()
        {
            if (SelectedRule != null)
                return SelectedRule.IsDirty;
            return false;
        }

        public void Cancel()
        {
            UIServices.SetBusyState();
            Initialise("");
        }

        public bool CanSave()
        {
            if (SelectedRule != null)
                return SelectedRule.IsDirty && !SelectedRule.HasPropertyErrors;
            return false;
        }

        public void Save()
        {
            UIServices.SetBusyState();

            try
            {
                var saveRule = SelectedRule;
                var savedRule = _domainProxy.SaveRule(saveRule);
                // The mapping and search screens reload their rules, and so does this one.
                _eventAggregator.GetEvent<MainModule.RulesChangedEvent>().Publish("The Rule " + savedRule.Name + " has been saved.");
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

        /// <summary>
        /// A new rule can't be created while the current one has property errors.
        /// </summary>
        private bool CanCreateRule()
        {
            if (SelectedRule != null)
                return !SelectedRule.HasPropertyErrors;
            return true;
        }

        /// <summary>
        /// The new rule is only added to the list; Save sends it to the server.
        /// </summary>
        private void CreateRule()
        {
            var rule = new Rule();
            ModelRules.Add(rule);
            SelectedRule = rule;
        }

        public bool CanDeleteRule()
        {
            return SelectedRule != null;
        }

        public void DeleteRule()
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Confirm Delete " + SelectedRule.Name,
                "Delete Rule Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                UIServices.SetBusyState();

                try
                {
                    var ruleName = SelectedRule.Name;
                    // A rule never saved exists only in this list.
                    if (SelectedRule.RuleId != Guid.Empty)
                    {
                        var deleted = _domainProxy.DeleteRule(SelectedRule.RuleId);
                    }
                    _eventAggregator.GetEvent<MainModule.RulesChangedEvent>().Publish("The Rule " + ruleName + " has been deleted.");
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
