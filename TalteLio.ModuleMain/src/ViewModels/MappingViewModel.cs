/*
 * View model for editing one mapping document in a docking document window. It loads the document
 * through IDomainProxy and exposes its Mappings for selection. Repeated instances of a destination
 * attribute can be added or removed in memory until Save or Cancel. Changes stay on the loaded
 * objects, and removed rows are collected until Initialise reloads the document from the proxy.
 * The selected row drives which commands are enabled and sets the custom rule and source flags.
 * Aggregator events refresh the rule list and, while there are no unsaved edits, the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using TalteLio.Domain.Model;
using Microsoft.Practices.Prism.Events;
using TalteLio.Contracts;
using System.Collections.ObjectModel;
using System.Windows;
using TalteLio.Infrastructure;
using ActiproSoftware.Windows.Controls.Docking;
using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.ModuleMain.ViewModels
{
    public class MappingViewModel : DockingItemViewModelBase
    {
        #region Fields

        /// <summary>
        /// The loaded document. Its Mappings list is edited in place, and its row order is the
        /// order that AddInstance renumbers into OrderNumber.
        /// </summary>
        private MappingDocument _mappingDocument;
        private Mapping _selectedMapping;
        /// <summary>
        /// Rows taken out by RemoveInstance since the last Initialise. Initialise replaces it with
        /// an empty list, and while it holds any rows RefreshMappings does not reload.
        /// </summary>
        private List<Mapping> _deletedMappings;
        /// <summary>
        /// Refilled from the proxy by RefreshRules and RefreshMappings. SelectedMapping takes its
        /// first entry as the rule for a row that has none.
        /// </summary>
        private ObservableCollection<Rule> _modelRules;
        /// <summary>
        /// These two flags mirror whether the selected row has a CustomSource or a CustomRule, and
        /// they are set by the SelectedMapping setter.
        /// </summary>
        private Boolean _isSelectedMappingSourceCustom;
        private Boolean _isSelectedMappingRuleCustom;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        /// <summary>
        /// Fetched once in the constructor. IsSelectedMappingRuleCustom assigns this same object to
        /// each row for which the flag is turned on.
        /// </summary>
        private readonly Rule _defaultRule;

        #endregion
        #region Constructor

        public MappingViewModel(IEventAggregator eventAggregator, Guid mappingDocumentId, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // The commands are created before Initialise runs, because setting SelectedMapping
            // there calls RaiseCanExecuteChanged on AddInstanceCommand and RemoveInstanceCommand,
            // which would still be null otherwise.
            this.SaveCommand = new DelegateCommand(this.Save, this.CanSave);
            this.CancelCommand = new DelegateCommand(this.Cancel, this.CanCancel);
            this.CloseCommand = new DelegateCommand(() => this.Close(), this.CanClose);
            this.AddInstanceCommand = new DelegateCommand(this.AddInstance, this.CanAddInstance);
            this.RemoveInstanceCommand = new DelegateCommand(this.RemoveInstance, this.CanRemoveInstance);
            // Rule and document changes published elsewhere reload this view's rules, and its
            // document while it holds no unsaved edits.
            _eventAggregator.GetEvent<MainModule.RulesChangedEvent>().Subscribe(RefreshRules);
            var mappingsChangedToken = _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Subscribe(RefreshMappings);

            _defaultRule = _domainProxy.GetCustomRule();

            Initialise(mappingDocumentId);
        }
        #endregion
        #region Commands

        public DelegateCommand CreateMappingDocumentCommand { get; set; }
        public DelegateCommand DeleteMappingDocumentCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// Gets the add instance command.
        /// </summary>
        /// <value>The add instance command.</value>
        public DelegateCommand AddInstanceCommand { get; set; }

        /// <summary>
        /// Gets the remove instance command.
        /// </summary>
        /// <value>The remove instance command.</value>
        public DelegateCommand RemoveInstanceCommand { get; set; }

        #endregion
        #region Methods

        private void Initialise(Guid mappingDocumentId)
        {
            // Replaces the document with a fresh copy from the proxy, so every in-memory edit to
            // rows is discarded. Save and Cancel both rely on this.
            this.MappingDocument = _domainProxy.GetMappingDocument(mappingDocumentId);
            this.Title = _mappingDocument.Name;
            // Pending removals belong to the old copy and are dropped with it.
            _deletedMappings = new List<Mapping>();
            if (this.MappingDocument.Mappings != null)
            {
                // Only a non-empty list gets a selection here, and that selection is its first
                // row.
                if (this.MappingDocument.Mappings.Count > 0)
                    this.SelectedMapping = this.MappingDocument.Mappings[0];
            }

            // On the first call, from the constructor, ModelRules is still null when the first row
            // is selected above, so that row gets no default rule from the setter. On later calls
            // the rule list loaded earlier is used.
            this.RefreshRules("");

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Mapping document loaded.");
        }

        private void RefreshRules(string msg)
        {
            // The string argument is not read. The whole rule list is fetched again, and the new
            // collection raises a change notification through the setter.
            this.ModelRules = new ObservableCollection<Rule>(_domainProxy.GetRules());
        }

        private void RefreshMappings(string msg)
        {
            // A reload would drop this view's unsaved edits (changed, added or removed rows), so
            // the stored document is not reloaded while there are any.
            if (_deletedMappings.Count > 0 || this.MappingDocument.Mappings.Any(m => m.IsDirty))
            {
                return;
            }
            // Guid.Empty stands for no selection. The FirstOrDefault below then matches nothing,
            // leaving SelectedMapping null.
            Guid selectedMappingId = _selectedMapping == null ? Guid.Empty : _selectedMapping.MappingId;
            this.MappingDocument = _domainProxy.GetMappingDocument(this.MappingDocument.MappingDocumentId);
            // The reloaded document holds new mapping objects, so the selection is taken over by id.
            this.SelectedMapping = this.MappingDocument.Mappings.FirstOrDefault(m => selectedMappingId != Guid.Empty && m.MappingId == selectedMappingId);
            this.ModelRules = new ObservableCollection<Rule>(_domainProxy.GetRules());
        }
        #endregion
        #region Properties

        public MappingDocument MappingDocument
        {
            get { return _mappingDocument; }
            set
            {
                // A null document is stored but raises no change notification.
                _mappingDocument = value;
                if (_mappingDocument != null)
                {
                    this.NotifyPropertyChanged("MappingDocument");
                }
            }
        }
        #endregion
        #region Command Methods

        private Boolean CanSave()
        {
            return true;
        }

        private void Save()
        {
            try
            {
                UIServices.SetBusyState();

                Guid selectedMappingDocumentId = _mappingDocument.MappingDocumentId;
                MappingDocument mappingDocument = _domainProxy.SaveMappingDocument(_mappingDocument);
                // Reloads the stored document and resets the pending removals. This view also
                // handles MappingDocumentsChangedEvent, so the publish below can make it reload
                // once more through RefreshMappings.
                this.Initialise(_mappingDocument.MappingDocumentId);
                _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Publish("");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Mapping document saved.");
            }
            catch (Exception exc)
            {
                // Failures in saving or reloading are published as ExceptionEvent instead of being
                // thrown, and the saved notification is then not sent.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(exc);
            }
        }

        private Boolean CanCancel()
        {
            return true;
        }

        private void Cancel()
        {
            // Rows added by AddInstance, rows removed by RemoveInstance and edited values are all
            // lost in this reload.
            Initialise(_mappingDocument.MappingDocumentId);
        }

        private Boolean CanClose()
        {
            return true;
        }

        private Boolean CanAddInstance()
        {
            List<Mapping> parentMappings;
            Int32 lastInstanceIndex;

            if (_selectedMapping != null)
            {
                if (_selectedMapping.DestinationAttribute != null)
                {
                    // Collects every row of the same destination attribute, highest
                    // DestinationAttributeIndex first.
                    parentMappings = this.MappingDocument.Mappings.Where(a => a.DestinationAttribute != null && a.DestinationAttribute.AttributeId == _selectedMapping.DestinationAttributeId).OrderByDescending(a => a.DestinationAttributeIndex).ToList();
                    if (parentMappings.Count > 0)
                    {
                        lastInstanceIndex = parentMappings[0].DestinationAttributeIndex;
                        // With MaxOccurs 3 and rows at indices 0 and 1, the highest index is 1 and
                        // 1 < 2, so adding is allowed. Once index 2 exists, 2 < 2 fails. MaxOccurs
                        // 0 is treated as no upper limit.
                        if (lastInstanceIndex < _selectedMapping.DestinationAttribute.MaxOccurs - 1 || _selectedMapping.DestinationAttribute.MaxOccurs == 0)
                            return true;
                    }
                }
            }
            return false;
        }

        private Boolean CanRemoveInstance()
        {
            if (_selectedMapping != null)
            {
                if (_selectedMapping.DestinationAttribute != null)
                {
                    // Index 0 is the first instance of the attribute and cannot be removed. Only
                    // rows with a higher index can.
                    if (_selectedMapping.DestinationAttributeIndex > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void AddInstance()
        {
            Int32 lastInstanceIndex;
            Guid entityTypeId;
            Int32 insertIndex;
            Attribute entityAttribute;
            Mapping descendantMapping;
            List<Attribute> entityAttributes;

            // This is the same query as in CanAddInstance. The new instance takes the next index
            // after the highest one, for example 2 after existing 0 and 1.
            List<Mapping> parentMappings = this.MappingDocument.Mappings.Where(a => a.DestinationAttribute != null && a.DestinationAttribute.AttributeId == _selectedMapping.DestinationAttributeId).OrderByDescending(a => a.DestinationAttributeIndex).ToList();
            lastInstanceIndex = parentMappings.Select(a => a.DestinationAttributeIndex).FirstOrDefault();
            // New rows go after the selected row and the rows following it whose ParentHierarchy
            // starts with the selected row's. For example, a row selected at 4 with "A/B", rows 5
            // and 6 under "A/B/C", and row 7 under "A/E" give insertIndex 7.
            insertIndex = this.MappingDocument.Mappings.IndexOf(this.SelectedMapping);

            while (insertIndex < this.MappingDocument.Mappings.Count && this.MappingDocument.Mappings[insertIndex].ParentHierarchy.StartsWith(this.SelectedMapping.ParentHierarchy))
            {
                insertIndex += 1;
            }

            // An attribute with an entity type gets a whole subtree. A clone of the attribute
            // heads the list, followed by the entity's attributes from GetEntityAttributesTree,
            // and each one becomes a row with the same new index.
            if (_selectedMapping.DestinationAttribute.EntityTypeId.HasValue)
            {
                entityTypeId = _selectedMapping.DestinationAttribute.EntityTypeId.Value;
                entityAttribute = (Attribute)_selectedMapping.DestinationAttribute.Clone();

                entityAttributes = _domainProxy.GetEntityAttributesTree(entityTypeId, _selectedMapping.DestinationAttribute.HierarchicalName);

                entityAttributes.Insert(0, entityAttribute);

                foreach (Attribute a in entityAttributes)
                {
                    descendantMapping = new Mapping();
                    descendantMapping.DestinationAttribute = a;
                    descendantMapping.SourceAttribute = null;
                    descendantMapping.MappingDocument = MappingDocument;
                    // New rows start with no source and the rule fetched for
                    // StaticRules.EmptyRuleId, with one GetRule call per row.
                    descendantMapping.Rule = _domainProxy.GetRule(StaticRules.EmptyRuleId);
                    descendantMapping.OrderNumber = _selectedMapping.OrderNumber;
                    descendantMapping.ParentHierarchy = a.ParentHierarchy;
                    descendantMapping.DestinationAttributeIndex = lastInstanceIndex + 1;
                    // insertIndex++ keeps the new rows next to each other in the order of
                    // entityAttributes.
                    this.MappingDocument.Mappings.Insert(insertIndex++, descendantMapping);
                }
            }
            else
            {
                // A plain attribute gets one new row, which shares the selected row's attribute
                // object rather than a clone.
                descendantMapping = new Mapping();
                descendantMapping.DestinationAttribute = _selectedMapping.DestinationAttribute;
                descendantMapping.SourceAttribute = null;
                descendantMapping.MappingDocument = MappingDocument;
                descendantMapping.Rule = _domainProxy.GetRule(StaticRules.EmptyRuleId);
                descendantMapping.OrderNumber = _selectedMapping.OrderNumber;
                descendantMapping.ParentHierarchy = _selectedMapping.DestinationAttribute.ParentHierarchy;
                descendantMapping.DestinationAttributeIndex = lastInstanceIndex + 1;
                this.MappingDocument.Mappings.Insert(insertIndex++, descendantMapping);
            }

            // Every row is renumbered from 0 in list order, so the OrderNumber copied from the
            // selected row above is replaced by the row's position.
            Int32 orderNumber = 0;
            foreach (Mapping m in this.MappingDocument.Mappings.ToList())
            {
                m.OrderNumber = orderNumber++;
            }

            // The selection is unchanged, so this call makes the command check the new highest
            // index against MaxOccurs again.
            AddInstanceCommand.RaiseCanExecuteChanged();
        }

        private void RemoveInstance()
        {
            Mapping instanceMapping = _selectedMapping;
            Guid parentAttributeId = _selectedMapping.DestinationAttributeId;
            // The row is found by reference, because Equals also matches other instances of the
            // same field. The rows after it that lie deeper in the hierarchy are its child rows,
            // inserted with it by AddInstance, and they go with it.
            Int32 index = this.MappingDocument.Mappings.ToList().FindIndex(m => ReferenceEquals(m, instanceMapping));
            String parentHierarchy = instanceMapping.ParentHierarchy ?? String.Empty;
            // For example, with rows "A/B" (the one removed), "A/B/C", "A/B/C/D" and "A/E", the
            // two rows under "A/B" move to _deletedMappings and "A/E" stops the loop.
            while (index + 1 < this.MappingDocument.Mappings.Count && (this.MappingDocument.Mappings[index + 1].ParentHierarchy ?? String.Empty).Length > parentHierarchy.Length && this.MappingDocument.Mappings[index + 1].ParentHierarchy.StartsWith(parentHierarchy))
            {
                _deletedMappings.Add(this.MappingDocument.Mappings[index + 1]);
                this.MappingDocument.Mappings.RemoveAt(index + 1);
            }
            // Child rows are removed one by one at index + 1, so index still points at the
            // selected row when it is removed here.
            this.MappingDocument.Mappings.RemoveAt(index);
            _deletedMappings.Add(instanceMapping);
            // Clearing the selection raises CanExecuteChanged for both instance commands, which
            // then report false.
            this.SelectedMapping = null;
        }

        public ObservableCollection<Attribute> ValidSourceAttributes
        {
            get
            {
                // Built anew from the source entity's attribute tree on every read. A null first
                // entry is added, the same value AddInstance gives SourceAttribute on new rows.
                ObservableCollection<Attribute> entityAttributes = new ObservableCollection<Attribute>(_domainProxy.GetEntityAttributesTree(_mappingDocument.SourceEntityId));
                entityAttributes.Insert(0, null);
                return entityAttributes;
            }
        }

        public ObservableCollection<Rule> ModelRules
        {
            get { return _modelRules; }
            set
            {
                // A null list is stored but raises no change notification.
                _modelRules = value;
                if (_modelRules != null)
                {
                    this.NotifyPropertyChanged("ModelRules");
                }
            }
        }

        #region SelectedMapping Property

        /// <summary>
        /// Gets or sets the selected mapping.
        /// </summary>
        /// <value>The selected mapping.</value>
        public Mapping SelectedMapping
        {
            get { return _selectedMapping; }
            set
            {
                _selectedMapping = value;
                // A null selection leaves both custom flags at their previous values.
                if (_selectedMapping != null)
                {
                    // A row without a rule takes the first entry of ModelRules, if the list is
                    // loaded and non-empty.
                    if (_selectedMapping.Rule == null)
                    {
                        if (this.ModelRules != null)
                        {
                            if(this.ModelRules.Count > 0)
                            {
                                _selectedMapping.Rule = this.ModelRules[0];
                            }
                        }
                    }
                    if (_selectedMapping.CustomRule != null)
                    {
                        // Setting true runs the IsSelectedMappingRuleCustom setter, which replaces
                        // the row's Rule with _defaultRule. So selecting a row that has a
                        // CustomRule also reassigns its Rule.
                        this.IsSelectedMappingRuleCustom = true;
                    }
                    else
                    {
                        this.IsSelectedMappingRuleCustom = false;
                    }
                    if (_selectedMapping.CustomSource != null)
                    {
                        this.IsSelectedMappingSourceCustom = true;
                    }
                    else
                    {
                        this.IsSelectedMappingSourceCustom = false;
                    }
                }
                this.NotifyPropertyChanged("SelectedMapping");
                this.NotifyPropertyChanged("ModelRules");
                // Both instance commands re-evaluate on every selection change, including a change
                // to null.
                this.AddInstanceCommand.RaiseCanExecuteChanged();
                this.RemoveInstanceCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            // Every item is reported as a Document, whatever the argument.
            return DockingWindowItemType.Document;
        }
        #region IsSelectedMappingSourceCustom Property

        public Boolean IsSelectedMappingSourceCustom
        {
            get { return _isSelectedMappingSourceCustom; }
            set
            {
                _isSelectedMappingSourceCustom = value;
                // Notifies on every set, even when the value is unchanged, and does not touch the
                // selected row's CustomSource.
                this.NotifyPropertyChanged("IsSelectedMappingSourceCustom");
            }
        }
        #endregion
        #region IsSelectedMappingRuleCustom Property

        public Boolean IsSelectedMappingRuleCustom
        {
            get { return _isSelectedMappingRuleCustom; }
            set
            {
                _isSelectedMappingRuleCustom = value;
                if (_isSelectedMappingRuleCustom && _selectedMapping != null)
                {
                    // Turning the flag on assigns the custom rule fetched in the constructor.
                    // Turning it off leaves Rule unchanged. With no selected mapping only the
                    // flag changes.
                    _selectedMapping.Rule = _defaultRule;
                }
                this.NotifyPropertyChanged("IsSelectedMappingRuleCustom");
            }
        }
        #endregion
        #endregion
    }
}
