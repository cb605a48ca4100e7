/*
 * View model for one entity's attributes, shown in a docked document tab. The constructor creates
 * the commands and calls Initialise, which loads the data-type and entity-type lists and the
 * entity through IDomainProxy, then selects the first attribute. Each edit changes the in-memory
 * entity, marks it dirty and raises CanExecuteChanged so the Save and Cancel buttons are
 * re-evaluated. Save writes through the proxy and Cancel discards edits; both then rerun
 * Initialise. Attribute order numbers are kept as 1..Count, and changes to the selected attribute
 * reach Attribute_PropertyChanged through its PropertyChanged event.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.ModuleMain.ViewModels
{
    public partial class EntityViewModel : DockingItemViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// The entity being edited. Save replaces it with the instance the proxy returns, and
        /// Initialise replaces it with a fresh copy from the proxy.
        /// </summary>
        private Entity _selectedEntity;
        private Attribute _selectedEntityAttribute;
        /// <summary>
        /// The last non-null selection, used as a template to pre-fill a newly added attribute when
        /// it is selected.
        /// </summary>
        private Attribute _prevSelectedEntityAttribute;
        private ObservableCollection<Entity> _modelEntityTypes;
        private ObservableCollection<DataType> _modelDataTypes;
        private ObservableCollection<AttributeDirection> _modelDirections;
        /// <summary>
        /// Attributes removed since the last Initialise. Every Initialise makes a new empty list,
        /// so a Save or a Cancel starts it again.
        /// </summary>
        private List<Attribute> _deletedAttributes;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }
            set
            {
                _saveCommand = value;
            }
        }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                _cancelCommand = value;
            }
        }

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
            set
            {
                _closeCommand = value;
            }
        }

        private DelegateCommand _createEntityCommand;
        public DelegateCommand CreateEntityCommand
        {
            get
            {
                return _createEntityCommand;
            }
            set
            {
                _createEntityCommand = value;
            }
        }

        private DelegateCommand _deleteEntityCommand;
        public DelegateCommand DeleteEntityCommand
        {
            get
            {
                return _deleteEntityCommand;
            }
            set
            {
                _deleteEntityCommand = value;
            }
        }

        private DelegateCommand _deleteEntityAttributeCommand;
        public DelegateCommand DeleteEntityAttributeCommand
        {
            get
            {
                return _deleteEntityAttributeCommand;
            }
            set
            {
                _deleteEntityAttributeCommand = value;
            }
        }

        private DelegateCommand _addEntityAttributeCommand;
        public DelegateCommand AddEntityAttributeCommand
        {
            get
            {
                return _addEntityAttributeCommand;
            }
            set
            {
                _addEntityAttributeCommand = value;
            }
        }

        private DelegateCommand _previousCommand;
        public DelegateCommand PreviousCommand
        {
            get
            {
                return _previousCommand;
            }
            set
            {
                _previousCommand = value;
            }
        }

        private DelegateCommand _nextCommand;
        public DelegateCommand NextCommand
        {
            get
            {
                return _nextCommand;
            }
            set
            {
                _nextCommand = value;
            }
        }

        private DelegateCommand _moveUpCommand;
        public DelegateCommand MoveUpCommand
        {
            get
            {
                return _moveUpCommand;
            }
            set
            {
                _moveUpCommand = value;
            }
        }

        private DelegateCommand _moveDownCommand;
        public DelegateCommand MoveDownCommand
        {
            get
            {
                return _moveDownCommand;
            }
            set
            {
                _moveDownCommand = value;
            }
        }

        private DelegateCommand _entityDoubleClickCommand;
        public DelegateCommand EntityDoubleClickCommand
        {
            get
            {
                return _entityDoubleClickCommand;
            }
            set
            {
                _entityDoubleClickCommand = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The commands must exist before Initialise runs, because setting SelectedEntityAttribute
        /// calls RaiseCanExecuteChanged on DeleteEntityAttributeCommand, MoveDownCommand and
        /// MoveUpCommand.
        /// </summary>
        public EntityViewModel(IEventAggregator eventAggregator, Guid entityId, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // init commands
            this.MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            this.MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
            this.SaveCommand = new DelegateCommand(Save, CanSave);
            this.CancelCommand = new DelegateCommand(Cancel, CanCancel);
            this.CloseCommand = new DelegateCommand(Close, CanClose);
            this.DeleteEntityAttributeCommand = new DelegateCommand(DeleteEntityAttribute, CanDeleteEntityAttribute);
            this.AddEntityAttributeCommand = new DelegateCommand(AddEntityAttribute, CanAddEntityAttribute);
            this.EntityDoubleClickCommand = new DelegateCommand(EntityDoubleClick, CanEntityDoubleClick);

            Initialise(entityId);
        }

        /// <summary>
        /// Also used by Save and Cancel to reload the same entity. It replaces the lookup lists,
        /// SelectedEntity and the deleted list, and the title.
        /// </summary>
        private void Initialise(Guid entityId)
        {
            // the model directions are not from the database
            InitialiseModelDirections();

            this.RefreshEntityTypes("");

            this.RefreshDataTypes("");

            // The next lines read Attributes and Name straight away, so GetEntity is expected to
            // return an entity for this id.
            this.SelectedEntity = _domainProxy.GetEntity(entityId);

            // The first attribute is selected only when there is at least one.
            if (this.SelectedEntity.Attributes.Count > 0)
            {
                this.SelectedEntityAttribute = SelectedEntity.Attributes[0];
            }

            _deletedAttributes = new List<Attribute>();
            // Reads the field set through SelectedEntity above, so the title follows the freshly
            // loaded entity.
            this.Title = _selectedEntity.Name;

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("");
        }

        #endregion

        /// <summary>
        /// Built in code in the fixed order Input, Output, InOut. ModelDirections exposes this list
        /// unchanged.
        /// </summary>
        private void InitialiseModelDirections()
        {
            _modelDirections = new ObservableCollection<AttributeDirection>();
            _modelDirections.Add(AttributeDirection.Input);
            _modelDirections.Add(AttributeDirection.Output);
            _modelDirections.Add(AttributeDirection.InOut);
        }

        private void RefreshEntityTypes(string msg)
        {
            // Assigned through the property so that NotifyPropertyChanged fires and bindings pick
            // up the whole new list.
            this.ModelEntityTypes = new ObservableCollection<Entity>(_domainProxy.GetEntityTypes());
        }

        private void RefreshDataTypes(string msg)
        {
            // Goes through the ModelDataTypes setter, which notifies only when the proxy's list
            // produced a non-null collection.
            this.ModelDataTypes = new ObservableCollection<DataType>(_domainProxy.GetDataTypes());
        }

        #region Command Handling

        /// <summary>
        /// Order numbers start at 1, so the attribute at position 1 cannot move up. With no
        /// selection the command is disabled.
        /// </summary>
        private bool CanMoveUp()
        {
            if (this.SelectedEntityAttribute != null)
            {
                return this.SelectedEntityAttribute.OrderNumber > 1;
            }

            return false;
        }

        /// <summary>
        /// Swaps order numbers with the neighbour just above. For example, if the selected
        /// attribute has order 3, the attribute with order 2 becomes 3 and the selected one becomes
        /// 2. After sorting it sits at index 1, which is selectedIndex - 2. First() throws if no
        /// attribute has the lower number, so this relies on the 1..Count invariant.
        /// </summary>
        private void MoveUp()
        {
            Attribute prevEntityAttr = null;

            int selectedIndex = this.SelectedEntityAttribute.OrderNumber;
            prevEntityAttr = _selectedEntity.Attributes.Where(x => x.OrderNumber == selectedIndex - 1).First();

            prevEntityAttr.OrderNumber = selectedIndex;
            this.SelectedEntityAttribute.OrderNumber = selectedIndex - 1;

            _selectedEntity.IsDirty = true;

            this.MoveDownCommand.RaiseCanExecuteChanged();
            this.MoveUpCommand.RaiseCanExecuteChanged();
            this.CancelCommand.RaiseCanExecuteChanged();
            this.SaveCommand.RaiseCanExecuteChanged();

            // The collection is rebuilt sorted so its positions match the new order numbers.
            // Reselecting through the property then re-attaches the change handler and raises the
            // move commands' CanExecuteChanged again.
            _selectedEntity.Attributes = new ObservableCollection<Attribute>(_selectedEntity.Attributes.OrderBy(x => x.OrderNumber).ToList());
            this.SelectedEntityAttribute = _selectedEntity.Attributes[selectedIndex - 2];
        }

        /// <summary>
        /// The last position equals Count, so the bottom attribute cannot move down.
        /// </summary>
        private bool CanMoveDown()
        {
            if (this.SelectedEntityAttribute != null)
            {
                return this.SelectedEntityAttribute.OrderNumber < _selectedEntity.Attributes.Count;
            }

            return false;
        }

        /// <summary>
        /// Mirror of MoveUp. For example, with order 2 of 4 selected, the attribute with order 3
        /// becomes 2 and the selected one becomes 3. In the sorted list it is at index 2, which
        /// equals selectedIndex.
        /// </summary>
        private void MoveDown()
        {
            Attribute nextEntityAttr = null;

            int selectedIndex = this.SelectedEntityAttribute.OrderNumber;
            nextEntityAttr = _selectedEntity.Attributes.Where(x => x.OrderNumber == selectedIndex + 1).First();
            nextEntityAttr.OrderNumber = selectedIndex;
            this.SelectedEntityAttribute.OrderNumber = selectedIndex + 1;

            _selectedEntity.IsDirty = true;

            this.MoveDownCommand.RaiseCanExecuteChanged();
            this.MoveUpCommand.RaiseCanExecuteChanged();
            this.CancelCommand.RaiseCanExecuteChanged();
            this.SaveCommand.RaiseCanExecuteChanged();

            _selectedEntity.Attributes = new ObservableCollection<Attribute>(_selectedEntity.Attributes.OrderBy(x => x.OrderNumber).ToList());
            this.SelectedEntityAttribute = _selectedEntity.Attributes[selectedIndex];
        }

        /// <summary>
        /// Returns true when there is no entity or nothing is dirty. When the entity or any
        /// attribute is dirty, it returns false if any attribute reports HasPropertyErrors. For
        /// example, a dirty entity with one attribute in error gives false.
        /// </summary>
        private bool CanSave()
        {
            bool isValid = false;
            bool containsDirtyAttribute = false;

            isValid = true;

            if (this.SelectedEntity != null)
            {
                // Where, then Select, then Any is true when at least one attribute has IsDirty
                // set.
                containsDirtyAttribute = SelectedEntity.Attributes.Where(x => x.IsDirty).Select(x => 1).Any();
                if (SelectedEntity.IsDirty || containsDirtyAttribute)
                {
                    isValid = _selectedEntity.Attributes.Where(x => x.HasPropertyErrors).Select(x => 1).Any() == false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// On success it publishes EntitiesChangedEvent, then a notification, then reloads by id.
        /// The returned entity is stored in the field directly, and Initialise then sets the
        /// property.
        /// </summary>
        private void Save()
        {
            UIServices.SetBusyState();

            // Exceptions are published to the matching event rather than rethrown. The two
            // specific types are caught before the general Exception clause. On failure the edited
            // entity stays in memory unchanged.
            try
            {
                _selectedEntity = _domainProxy.SaveEntity(_selectedEntity);

                _eventAggregator.GetEvent<MainModule.EntitiesChangedEvent>().Publish("");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("The Entity was saved successfully.");

                this.Initialise(_selectedEntity.EntityId);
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
        /// Looks only at the entity's own IsDirty flag. CanSave also looks at the attributes'
        /// flags.
        /// </summary>
        private bool CanCancel()
        {
            if (this.SelectedEntity != null)
            {
                return this.SelectedEntity.IsDirty;
            }

            return false;
        }

        /// <summary>
        /// Reloading from the proxy discards every in-memory edit, including added, deleted and
        /// reordered attributes.
        /// </summary>
        private void Cancel()
        {
            this.Initialise(this.SelectedEntity.EntityId);
        }

        private bool CanClose()
        {
            return true;
        }

        private bool CanDeleteEntityAttribute()
        {
            return this.SelectedEntityAttribute != null;
        }

        /// <summary>
        /// For example, deleting order 2 of 4 renumbers 3 to 2 and 4 to 3, then removes the
        /// attribute, leaving orders 1..3.
        /// </summary>
        private void DeleteEntityAttribute()
        {
            // keep the ones we have deleted
            _deletedAttributes.Add(_selectedEntityAttribute);
            // The attributes after it move up one place, so the order numbers keep running
            // 1..Count without a gap that MoveUp and MoveDown cannot cross.
            foreach (Attribute attr in this.SelectedEntity.Attributes.Where(x => x.OrderNumber > _selectedEntityAttribute.OrderNumber))
            {
                attr.OrderNumber--;
            }
            bool removed = this.SelectedEntity.Attributes.Remove(_selectedEntityAttribute);

            _selectedEntity.IsDirty = true;
            this.CancelCommand.RaiseCanExecuteChanged();
            this.SaveCommand.RaiseCanExecuteChanged();
        }

        private bool CanAddEntityAttribute()
        {
            return true;
        }

        /// <summary>
        /// For example, with three attributes the new one gets order 4. Selecting it through the
        /// property lets the setter copy settings from the previous selection while its id is empty
        /// and its name null.
        /// </summary>
        private void AddEntityAttribute()
        {
            Attribute newAttribute = null;

            newAttribute = new Attribute();

            // string is the default
            newAttribute.DataTypeId = TalteLio.Domain.Model.SystemDataType.String;
            // it goes last, so the order numbers keep running 1..Count
            newAttribute.OrderNumber = SelectedEntity.Attributes.Count + 1;

            SelectedEntity.Attributes.Add(newAttribute);
            this.SelectedEntityAttribute = newAttribute;

            // The entity flag is set here as well as on the attribute list, so CanCancel, which
            // reads only the entity flag, enables Cancel.
            _selectedEntity.IsDirty = true;
            this.CancelCommand.RaiseCanExecuteChanged();
            this.SaveCommand.RaiseCanExecuteChanged();
        }

        private bool CanEntityDoubleClick()
        {
            return true;
        }

        /// <summary>
        /// Opens the entity an entity-typed attribute refers to in a tab of its own.
        /// </summary>
        private void EntityDoubleClick()
        {
            // Publishes only when an attribute is selected and it refers to an entity type.
            // Otherwise a double-click does nothing.
            if (this.SelectedEntityAttribute != null && this.SelectedEntityAttribute.EntityType != null)
            {
                _eventAggregator.GetEvent<MainModule.DisplayEntityAttributesEvent>().Publish(this.SelectedEntityAttribute.EntityType.EntityId);
            }
        }

        #endregion

        /// <summary>
        /// Builds a new collection on every get, holding the 11 values 0 through 10 inclusive.
        /// </summary>
        public ObservableCollection<int> ModelOccurrences
        {
            get
            {
                ObservableCollection<int> occurrences = null;
                int i = 0;

                occurrences = new ObservableCollection<int>();
                for (i = 0; i <= 10; i++)
                {
                    occurrences.Add(i);
                }

                return occurrences;
            }
        }

        public ObservableCollection<Entity> ModelEntityTypes
        {
            get
            {
                return _modelEntityTypes;
            }
            set
            {
                _modelEntityTypes = value;
                NotifyPropertyChanged("ModelEntityTypes");
            }
        }

        /// <summary>
        /// A null assignment is stored but raises no change notification.
        /// </summary>
        public ObservableCollection<DataType> ModelDataTypes
        {
            get
            {
                return _modelDataTypes;
            }
            set
            {
                _modelDataTypes = value;

                if (_modelDataTypes != null)
                {
                    this.NotifyPropertyChanged("ModelDataTypes");
                }
            }
        }

        public ObservableCollection<AttributeDirection> ModelDirections
        {
            get
            {
                return _modelDirections;
            }
        }

        /// <summary>
        /// The visibility properties below read SelectedEntity.EntityFormat, so they expect an
        /// entity with a format to be set.
        /// </summary>
        public Entity SelectedEntity
        {
            get
            {
                return _selectedEntity;
            }
            set
            {
                _selectedEntity = value;
                this.NotifyPropertyChanged("SelectedEntity");
            }
        }

        /// <summary>
        /// Each non-null selection adds an Attribute_PropertyChanged handler to that attribute,
        /// and the previous selection's handler is removed.
        /// </summary>
        public Attribute SelectedEntityAttribute
        {
            get
            {
                return _selectedEntityAttribute;
            }
            set
            {
                // The handler is removed from the old attribute before it is replaced, so edits to
                // an attribute that is no longer selected stop re-evaluating Save and Cancel.
                if (_selectedEntityAttribute != null)
                {
                    _selectedEntityAttribute.PropertyChanged -= new PropertyChangedEventHandler(Attribute_PropertyChanged);
                }

                _selectedEntityAttribute = value;

                if (_selectedEntityAttribute != null)
                {
                    _selectedEntityAttribute.PropertyChanged += new PropertyChangedEventHandler(Attribute_PropertyChanged);

                    // default the info from the last one that was selected to make it easier to enter data
                    if (_selectedEntityAttribute.AttributeId == Guid.Empty)
                    {
                        // The copying runs only for an attribute not yet saved (empty id), still
                        // unnamed, and when there was an earlier selection. The data type is kept
                        // when the previous one has none.
                        if (_selectedEntityAttribute.Name == null && _prevSelectedEntityAttribute != null)
                        {
                            _selectedEntityAttribute.DataType = _prevSelectedEntityAttribute.DataType != null ? _prevSelectedEntityAttribute.DataType : _selectedEntityAttribute.DataType;
                            _selectedEntityAttribute.DefaultValue = _prevSelectedEntityAttribute.DefaultValue;
                            _selectedEntityAttribute.Direction = _prevSelectedEntityAttribute.Direction;
                            _selectedEntityAttribute.MinLength = _prevSelectedEntityAttribute.MinLength;
                            _selectedEntityAttribute.MaxLength = _prevSelectedEntityAttribute.MaxLength;
                            _selectedEntityAttribute.MinOccurs = _prevSelectedEntityAttribute.MinOccurs;
                            _selectedEntityAttribute.MaxOccurs = _prevSelectedEntityAttribute.MaxOccurs;
                            _selectedEntityAttribute.Length = _prevSelectedEntityAttribute.Length;
                        }
                    }

                    // Updated only for non-null values, so clearing the selection keeps the last
                    // attribute as the template.
                    _prevSelectedEntityAttribute = value;
                    this.NotifyPropertyChanged("SelectedEntityAttribute");
                    this.NotifyPropertyChanged("IsAttributeSelected");
                    this.NotifyPropertyChanged("SelectedEntityAttribute.MaxLengthIncludingOver");
                    this.NotifyPropertyChanged("PatternVisibility");
                }

                // Raised outside the null check as well, so clearing the selection also updates
                // IsAttributeSelected bindings.
                this.NotifyPropertyChanged("IsAttributeSelected");
                this.DeleteEntityAttributeCommand.RaiseCanExecuteChanged();
                this.MoveDownCommand.RaiseCanExecuteChanged();
                this.MoveUpCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAttributeSelected
        {
            get
            {
                if (this.SelectedEntityAttribute != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// In WPF, Hidden keeps the layout space of the element. This getter reads
        /// SelectedEntityAttribute without a null check.
        /// </summary>
        public Visibility PrecisionScaleVisibility
        {
            get
            {
                if (this.SelectedEntityAttribute.IsNumeric == false)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The exact opposite of LengthVisibility. The fixed-width text format shows a single
        /// Length, and the other formats show min and max lengths.
        /// </summary>
        public Visibility MinMaxLengthVisibility
        {
            get
            {
                if (this.SelectedEntity.EntityFormat.Name == EntityFormatType.FixedWidthText)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public Visibility LengthVisibility
        {
            get
            {
                if (this.SelectedEntity.EntityFormat.Name == EntityFormatType.FixedWidthText)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        public Visibility DirectionVisibility
        {
            get
            {
                // Direction is hidden only for the delimited-text format.
                if (this.SelectedEntity.EntityFormat.Name == EntityFormatType.DelimitedText)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Compares the lower-cased name, so "Date" and "DATE" both show the pattern field. The
        /// setter raises this notification on each non-null selection.
        /// </summary>
        public Visibility PatternVisibility
        {
            get
            {
                if (this.SelectedEntityAttribute.DataType.Name.ToLower() == "date")
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Every instance is placed as a document window, whatever item is passed.
        /// </summary>
        public override ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType.Document;
        }

        #region Property Changed

        /// <summary>
        /// Handles changes on the selected attribute only, because the setter moves the
        /// subscription. A DataTypeId change swaps in the matching DataType object from
        /// ModelDataTypes.
        /// </summary>
        void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataTypeId")
            {
                if (this.SelectedEntityAttribute.DataType == null || this.SelectedEntityAttribute.DataType.DataTypeId != this.SelectedEntityAttribute.DataTypeId)
                {
                    // SingleOrDefault gives null when no data type has the id and throws when more
                    // than one does.
                    this.SelectedEntityAttribute.DataType = this.ModelDataTypes.SingleOrDefault(x => x.DataTypeId == this.SelectedEntityAttribute.DataTypeId);

                    // A case-sensitive match on "Entity". It defaults the referenced entity type
                    // to the first one in the list, and does so only when the list is not empty.
                    if (SelectedEntityAttribute.DataType.Name == "Entity")
                    {
                        if (ModelEntityTypes.Count > 0)
                        {
                            this.SelectedEntityAttribute.EntityType = ModelEntityTypes[0];
                        }
                    }
                }
            }

            // Any property change on the selected attribute, not just DataTypeId, re-evaluates
            // Save and Cancel.
            this.SaveCommand.RaiseCanExecuteChanged();
            this.CancelCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
