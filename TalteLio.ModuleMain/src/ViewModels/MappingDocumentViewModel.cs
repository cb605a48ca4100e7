/*
 * Drives a docking document window for editing mapping documents. It loads contexts, filter
 * entries, mapping documents and root entities from the domain proxy, keeps one document selected,
 * and exposes commands to create, delete, save, cancel and open the mappings, requirements and
 * images editors. Selection always runs through the SelectedMappingDocument setter, which swaps in
 * a fresh copy from the proxy for documents with a non-empty id, hooks that copy's change
 * notifications and re-evaluates the state-dependent commands. Initialise rebuilds every list and
 * is reused by Save and Cancel to discard local state. Coordination with other views goes through
 * the event aggregator: incoming change events trigger reloads, and outgoing events report status,
 * notifications, errors and which editor to open.
 */
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace TalteLio.ModuleMain.ViewModels
{
  /// <summary>
  /// Also implements IDataErrorInfo, so bindings on the source and destination entity pickers are
  /// validated through the indexer further down, with the results kept in the selected document's
  /// PropertyErrors.
  /// </summary>
  public class MappingDocumentViewModel : DockingItemViewModelBase, IDataErrorInfo
  {
    /// <summary>
    /// For a document with a non-empty id this holds the copy returned by the proxy, so it is
    /// usually a different instance from the one in ModelMappingDocuments. A document with an empty
    /// id stays the same instance.
    /// </summary>
    private MappingDocument _selectedMappingDocument;
    private Context _selectedContextFilter;
    private readonly IEventAggregator _eventAggregator;
    private readonly IDomainProxy _domainProxy;
    private ObservableCollection<Context> _modelContexts;
    /// <summary>
    /// A separate collection from _modelContexts, so the extra "All" entry added for filtering
    /// never appears among the context choices for a document.
    /// </summary>
    private ObservableCollection<Context> _modelContextFilters;
    private ObservableCollection<MappingDocument> _modelMappingDocuments;
    private ObservableCollection<Entity> _modelEntities;

    public MappingDocumentViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
    {
      // Set before any proxy loading in this constructor, including the loads that Initialise
      // triggers.
      UIServices.SetBusyState();

      _eventAggregator = eventAggregator;
      _domainProxy = domainProxy;

      // Initialise the commands availble on this UI
      CreateMappingDocumentCommand = new DelegateCommand(CreateMappingDocument, CanCreateMappingDocument);
      DeleteMappingDocumentCommand = new DelegateCommand(DeleteMappingDocument, CanDeleteMappingDocument);
      SaveCommand = new DelegateCommand(Save, CanSave);
      CancelCommand = new DelegateCommand(Cancel, CanCancel);
      CloseCommand = new DelegateCommand(Close, CanClose);

      MappingsCommand = new DelegateCommand(EditMappings, CanEditMappings);
      RequirementsCommand = new DelegateCommand(EditRequirements, CanEditRequirements);
      ImagesCommand = new DelegateCommand(EditImages, CanEditImages);

      // Both change events carry a string payload, matching the string parameter of the refresh
      // methods, which they do not read. A change made in another view, or this view's own Save,
      // reloads the lists here.
      var mappingDocumentsChangedSubscriptionToken = _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Subscribe(RefreshMappingDocuments);
      var entitiesChangedSubscriptionToken = _eventAggregator.GetEvent<MainModule.EntitiesChangedEvent>().Subscribe(RefreshEntities);

      // Runs last because the property setters it triggers call RaiseCanExecuteChanged on the
      // commands created above, which would throw if those commands were still null.
      Initialise();
    }

    #region Commands

    public DelegateCommand CreateMappingDocumentCommand { get; set; }
    public DelegateCommand DeleteMappingDocumentCommand { get; set; }
    public DelegateCommand SaveCommand { get; set; }
    public DelegateCommand CancelCommand { get; set; }
    public DelegateCommand CloseCommand { get; set; }

    public DelegateCommand MappingsCommand { get; set; }
    public DelegateCommand RequirementsCommand { get; set; }
    public DelegateCommand SelectImageCommand { get; set; }
    public DelegateCommand ImagesCommand { get; set; }

    #endregion Commands

    private void Initialise()
    {
      // Replacing ModelContextFilters reselects the previous filter by id, and through the
      // SelectedContextFilter setter that already reloads the document list.
      RefreshContexts("");

      // Only when the previous filter id has no match, as on first load, is the filter set to the
      // first entry, which is the "All" entry inserted by RefreshContexts.
      if (SelectedContextFilter == null)
      {
        if (ModelContextFilters != null)
        {
          if (ModelContextFilters.Count > 0)
          {
            SelectedContextFilter = ModelContextFilters[0];
          }
        }
      }

      // Reloads again under the chosen filter and reselects the current document by id. The
      // selection is cleared if the filter now hides that document.
      RefreshMappingDocuments("");

      RefreshEntities("");

      // These setters act on whichever document is selected at this point. With none selected, as
      // on first construction, they change nothing.
      if (ModelEntities != null)
      {
        if (ModelEntities.Count > 0)
        {
          SelectedSourceEntity = ModelEntities[0];
          SelectedDestinationEntity = ModelEntities[0];
        }
      }

      if (ModelMappingDocuments != null)
      {
        if (ModelMappingDocuments.Count > 0)
        {
          // Selection always resets to the first document, so Cancel does not keep the previous
          // selection; Save selects the saved document again afterwards.
          SelectedMappingDocument = ModelMappingDocuments[0];
        }
      }

      // Published at the end of every Initialise, so it also follows Save and Cancel.
      _eventAggregator.GetEvent<StatusChangedEvent>().Publish(Status.Ready);
    }

    #region Document

    #region Save

    /// <summary>
    /// Save needs a selection that has unsaved edits and that reports no property errors of its
    /// own.
    /// </summary>
    private bool CanSave()
    {
      if (IsMappingDocumentSelected)
      {
        if (SelectedMappingDocument.IsDirty)
        {
          return !SelectedMappingDocument.HasPropertyErrors;
        }
      }

      return false;
    }

    /// <summary>
    /// Persists the selected document, then rebuilds the view from the proxy. Failures are never
    /// rethrown but published as events by type, most specific first, so the Exception handler only
    /// receives what the other two do not match.
    /// </summary>
    private void Save()
    {
      try
      {
        UIServices.SetBusyState();

        var id = SelectedMappingDocument.MappingDocumentId;
        // The returned document, not the edited instance, is the one selected afterwards.
        var savedDocument = _domainProxy.SaveMappingDocument(SelectedMappingDocument);

        // Reloads everything from the proxy, which moves the selection to the first document in
        // the list, so the saved document is selected again.
        Initialise();
        SelectedMappingDocument = savedDocument;

        // This view model subscribes to the same event, so its own RefreshMappingDocuments runs as
        // well. That reloads the list and reselects the saved document by id.
        _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Publish("Updated");
        _eventAggregator.GetEvent<NotificationEvent>().Publish("Mapping Document saved");
      }
      catch (UserException userException)
      {
        _eventAggregator.GetEvent<UserExceptionEvent>().Publish(userException);
      }
      catch (DataLayerException dataLayerException)
      {
        _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dataLayerException);
      }
      catch (Exception exception)
      {
        _eventAggregator.GetEvent<ExceptionEvent>().Publish(exception);
      }
    }

    #endregion Save

    #region Create

    private bool CanCreateMappingDocument()
    {
      return true;
    }

    /// <summary>
    /// Builds a document that exists only in the local list until it is saved, with the proxy's
    /// default requirements and the first context preselected. If its id is empty, which the editor
    /// commands treat as unsaved, the selection setter keeps this instance, so the listed entry and
    /// the selection are the same object.
    /// </summary>
    private void CreateMappingDocument()
    {
      var newMappingDocument = new MappingDocument();

      var requirements = new ObservableCollection<MappingDocumentRequirement>();
      foreach (var requirement in _domainProxy.GetRequirementsIncludedByDefault())
      {
        // Each link points back to the new document, is flagged IsNew and carries a copy of the
        // requirement's RequirementId.
        requirements.Add(new MappingDocumentRequirement
          {
            MappingDocument = newMappingDocument, //Inverse Mapping
            Requirement = requirement,
            IsNew = true,
            RequirementId = requirement.RequirementId
          });
      }

      newMappingDocument.Requirements = requirements;

      // The document is left without a context when the proxy returned no contexts.
      if (ModelContexts != null)
      {
        if (ModelContexts.Count > 0)
        {
          newMappingDocument.Context = ModelContexts[0];
        }
      }

      // Added before selecting, so the list already contains the document when the selection
      // change is announced.
      ModelMappingDocuments.Add(newMappingDocument);
      SelectedMappingDocument = newMappingDocument;
    }

    #endregion Create

    #region Delete

    /// <summary>
    /// Only a selection is needed. Unsaved documents can be deleted too, and they are removed from
    /// the list by reference.
    /// </summary>
    private bool CanDeleteMappingDocument()
    {
      return SelectedMappingDocument != null;
    }

    private void DeleteMappingDocument()
    {
      // The name is appended directly to the confirmation text. Any answer other than Yes leaves
      // the list and the selection unchanged.
      var result = MessageBox.Show(Strings.ConfirmDelete + SelectedMappingDocument.Name, Strings.QuestionCaption, MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (result == MessageBoxResult.Yes)
      {
        try
        {
          UIServices.SetBusyState();

          // The index is taken before removal so the next document slides into the same slot.
          // Deleting index 0 of 3 selects the former index 1. Deleting index 2 of 3 leaves a count
          // of 2, so nothing is selected.
          // A saved document is selected as a fresh copy, so its listed instance is found by id.
          var listedDocument = SelectedMappingDocument.MappingDocumentId == Guid.Empty ? SelectedMappingDocument : ModelMappingDocuments.FirstOrDefault(m => m.MappingDocumentId == SelectedMappingDocument.MappingDocumentId);
          var index = ModelMappingDocuments.IndexOf(listedDocument);

          // The proxy call comes before the local removal, so if it throws, the list and the
          // selection stay as they were.
          var deleteSucceeded = _domainProxy.DeleteMappingDocument(SelectedMappingDocument.MappingDocumentId);
          var removedSucceeded = ModelMappingDocuments.Remove(listedDocument);

          if (index >= 0 && index < ModelMappingDocuments.Count)
          {
            SelectedMappingDocument = ModelMappingDocuments[index];
          }
          else
          {
            SelectedMappingDocument = null;
          }

          _eventAggregator.GetEvent<NotificationEvent>().Publish(Strings.RecordDeleted);
        }
        catch (UserException userException)
        {
          _eventAggregator.GetEvent<UserExceptionEvent>().Publish(userException);
        }
        catch (DataLayerException dataLayerException)
        {
          var message = dataLayerException.ValidationError;
          var innerMessage = dataLayerException.InnerException.Message;
          _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dataLayerException);
        }
      }
    }

    #endregion Delete

    #region Refresh

    /// <summary>
    /// GetContextList returns a new collection on each call, so the two lists are independent. The
    /// "All" entry is inserted after the ModelContextFilters setter has already run, so that
    /// setter's reselection by id searches only the contexts that came from the proxy.
    /// </summary>
    private void RefreshContexts(string msg)
    {
      ModelContexts = GetContextList();
      ModelContextFilters = GetContextList();
      ModelContextFilters.Insert(0, new Context { Name = "All" });
    }

    /// <summary>
    /// A null filter, or one whose ContextId is empty, means no filtering. SingleOrDefault throws
    /// when two loaded documents share the selected id; that error, like a proxy failure, is
    /// published instead of thrown.
    /// </summary>
    private void RefreshMappingDocuments(string msg)
    {
      try
      {
        if (SelectedContextFilter == null || SelectedContextFilter.ContextId == Guid.Empty)
        {
          ModelMappingDocuments = new ObservableCollection<MappingDocument>(_domainProxy.GetMappingDocuments());
        }
        else
        {
          ModelMappingDocuments = new ObservableCollection<MappingDocument>(_domainProxy.GetMappingDocuments().Where(x => x.ContextId == _selectedContextFilter.ContextId).ToList());
        }

        if (SelectedMappingDocument != null)
        {
          // Reselecting goes through the setter, which fetches a fresh copy once more. A document
          // hidden by the filter leaves nothing selected.
          SelectedMappingDocument = ModelMappingDocuments.Where(m => m.MappingDocumentId == SelectedMappingDocument.MappingDocumentId).SingleOrDefault();
        }
      }
      catch (Exception exception)
      {
        _eventAggregator.GetEvent<ExceptionEvent>().Publish(exception);
      }
    }

    /// <summary>
    /// Only root entities are offered as source and destination choices.
    /// </summary>
    private void RefreshEntities(string msg)
    {
      try
      {
        ModelEntities = new ObservableCollection<Entity>(_domainProxy.GetRootEntities());
      }
      catch (Exception exception)
      {
        _eventAggregator.GetEvent<ExceptionEvent>().Publish(exception);
      }
    }

    #endregion Refresh

    #region Cancel

    /// <summary>
    /// Cancel is offered only when the selected document reports unsaved changes.
    /// </summary>
    private bool CanCancel()
    {
      if (IsMappingDocumentSelected)
      {
        return SelectedMappingDocument.IsDirty;
      }

      return false;
    }

    /// <summary>
    /// Discards edits by reloading everything from the proxy. An unsaved new document disappears,
    /// because it existed only in the local list.
    /// </summary>
    private void Cancel()
    {
      Initialise();
    }

    #endregion Cancel

    #region Close

    private bool CanClose()
    {
      return true;
    }

    #endregion Close

    #region EditMappings

    /// <summary>
    /// Uses this view model's HasPropertyErrors, which the IDataErrorInfo indexer fills, whereas
    /// CanSave asks the document. The null check comes first because HasPropertyErrors dereferences
    /// the selection.
    /// </summary>
    private bool CanEditMappings()
    {
      if (SelectedMappingDocument != null)
      {
        return !HasPropertyErrors;
      }
      
      return false;
    }

    /// <summary>
    /// An unsaved document is saved without asking. A saved document with edits gets a
    /// Yes/No/Cancel prompt: Yes saves, No opens the editor without saving, and Cancel stops. When
    /// Save fails it publishes the error and returns normally, so the display event is still raised
    /// afterwards.
    /// </summary>
    private void EditMappings()
    {
      if (SelectedMappingDocument.MappingDocumentId == Guid.Empty)
      {
        Save();
      }
      else
      {
        if (SelectedMappingDocument.IsDirty)
        {
          var result = MessageBox.Show(Strings.SaveChangesQuestion, Strings.Question, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

          if (result == MessageBoxResult.Yes)
          {
            Save();
          }
          else
          {
            if (result == MessageBoxResult.Cancel)
            {
              return;
            }
          }
        }
      }

      // Reads the id after any Save has run, when the selection is already the document the proxy
      // returned.
      _eventAggregator.GetEvent<MainModule.DisplayMappingsEvent>().Publish(SelectedMappingDocument.MappingDocumentId);
    }

    #endregion EditMappings

    #region EditRequirements

    private bool CanEditRequirements()
    {
      if (SelectedMappingDocument != null)
      {
        return !HasPropertyErrors;
      }

      return false;
    }

    /// <summary>
    /// Follows the same save-first flow as EditMappings with its own prompt text, and ends in the
    /// requirements editor event.
    /// </summary>
    private void EditRequirements()
    {
      if (SelectedMappingDocument.MappingDocumentId == Guid.Empty)
      {
        Save();
      }
      else
      {
        if (SelectedMappingDocument.IsDirty)
        {
          var result = MessageBox.Show(Strings.SaveChangesBeforeEditQuestion, Strings.Question, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

          if (result == MessageBoxResult.Yes)
          {
            Save();
          }
          else
          {
            if (result == MessageBoxResult.Cancel)
            {
              return;
            }
          }
        }
      }

      _eventAggregator.GetEvent<MainModule.DisplayMappingRequirementsEvent>().Publish(SelectedMappingDocument.MappingDocumentId);
    }

    #endregion EditRequirements

    #region SelectImage

    /// <summary>
    /// Recomputed whenever the selection changes, because the setter raises its notification. A
    /// document with a null ImageId gets the not-selected text.
    /// </summary>
    public string ImageSelected
    {
      get
      {
        if (SelectedMappingDocument != null)
        {
          if (SelectedMappingDocument.ImageId != null)
          {
            return Strings.ImageSelected;
          }
        }

        return Strings.MapsNotSelected;
      }
    }

    #endregion SelectImage

    #region EditImages

    private bool CanEditImages()
    {
      if (SelectedMappingDocument != null)
      {
        return !HasPropertyErrors;
      }

      return false;
    }

    /// <summary>
    /// Follows the same save-first flow as EditMappings and ends in the images editor event.
    /// </summary>
    private void EditImages()
    {
      if (SelectedMappingDocument.MappingDocumentId == Guid.Empty)
      {
        Save();
      }
      else
      {
        if (SelectedMappingDocument.IsDirty)
        {
          var result = MessageBox.Show(Strings.SaveChangesBeforeEditQuestion, Strings.Question, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

          if (result == MessageBoxResult.Yes)
          {
            Save();
          }
          else
          {
            if (result == MessageBoxResult.Cancel)
            {
              return;
            }
          }
        }
      }

      _eventAggregator.GetEvent<MainModule.DisplayMappingImagesEvent>().Publish(SelectedMappingDocument.MappingDocumentId);
    }

    #endregion EditImages

    #endregion Document

    #region Properties

    #region ModelContexts

    /// <summary>
    /// Setting null stores the value but raises no change notification. The other list properties
    /// below follow the same pattern.
    /// </summary>
    public ObservableCollection<Context> ModelContexts
    {
      get
      {
        return _modelContexts;
      }
      set
      {
        _modelContexts = value;

        if (_modelContexts != null)
        {
          NotifyPropertyChanged("ModelContexts");
        }
      }
    }

    #endregion ModelContexts

    #region ModelContextFilters

    /// <summary>
    /// Keeps the filter choice across reloads by capturing its id first and then reselecting the
    /// match in the new list. That reselection also reloads the documents through the
    /// SelectedContextFilter setter. With no match the filter becomes null, which means no
    /// filtering.
    /// </summary>
    public ObservableCollection<Context> ModelContextFilters
    {
      get
      {
        return _modelContextFilters;
      }
      set
      {
        var selectedContextFilterId = Guid.Empty;
        if (SelectedContextFilter != null)
        {
          selectedContextFilterId = SelectedContextFilter.ContextId;
        }

        _modelContextFilters = value;

        if (_modelContextFilters != null)
        {
          NotifyPropertyChanged("ModelContextFilters");
          SelectedContextFilter = _modelContextFilters.FirstOrDefault(x => x.ContextId == selectedContextFilterId);
        }
      }
    }

    #endregion ModelContextFilters

    #region ModelMappingDocuments

    public ObservableCollection<MappingDocument> ModelMappingDocuments
    {
      get
      {
        return _modelMappingDocuments;
      }
      set
      {
        _modelMappingDocuments = value;

        if (_modelMappingDocuments != null)
        {
          NotifyPropertyChanged("ModelMappingDocuments");
        }
      }
    }

    #endregion ModelMappingDocuments

    #region ModelEntities

    public ObservableCollection<Entity> ModelEntities
    {
      get
      {
        return _modelEntities;
      }
      set
      {
        _modelEntities = value;

        if (_modelEntities != null)
        {
          NotifyPropertyChanged("ModelEntities");
        }
      }
    }

    #endregion ModelEntities

    #region SelectedContextFilter

    /// <summary>
    /// Every assignment reloads documents from the proxy, even when the same filter is assigned
    /// again. Unlike RefreshMappingDocuments, it has no exception handling and does not reselect
    /// the document. For example, a context matching two of five stored documents leaves a list of
    /// two.
    /// </summary>
    public Context SelectedContextFilter
    {
      get
      {
        return _selectedContextFilter;
      }
      set
      {
        _selectedContextFilter = value;

        if (_selectedContextFilter == null || _selectedContextFilter.ContextId == Guid.Empty)
        {
          ModelMappingDocuments = new ObservableCollection<MappingDocument>(_domainProxy.GetMappingDocuments());
        }
        else
        {
          ModelMappingDocuments = new ObservableCollection<MappingDocument>(_domainProxy.GetMappingDocuments().Where(x => x.ContextId == _selectedContextFilter.ContextId).ToList());
        }

        NotifyPropertyChanged("SelectedContextFilter");
        NotifyPropertyChanged("ModelMappingDocuments");
      }
    }

    #endregion SelectedContextFilter

    #region SelectedMappingDocument

    /// <summary>
    /// Order matters here. The handler is detached from the outgoing document before the field
    /// changes, then attached to whatever instance ends up stored, which for a document with a
    /// non-empty id is the fresh copy fetched by that id.
    /// </summary>
    public MappingDocument SelectedMappingDocument
    {
      get
      {
        return _selectedMappingDocument;
      }
      set
      {
        if (_selectedMappingDocument != null)
        {
          _selectedMappingDocument.PropertyChanged -= MappingDocument_PropertyChanged;
        }
        _selectedMappingDocument = value;

        if (_selectedMappingDocument != null)
        {
          if (_selectedMappingDocument.MappingDocumentId != Guid.Empty)
          {
            _selectedMappingDocument = _domainProxy.GetMappingDocument(value.MappingDocumentId);
          }

          _selectedMappingDocument.PropertyChanged += MappingDocument_PropertyChanged;
        }

        // Every label and binding that reads the selection is refreshed, and the state-dependent
        // commands re-evaluate. Create and Close are always enabled, so they are not raised.
        NotifyPropertyChanged("SelectedMappingDocument");
        NotifyPropertyChanged("SelectedSourceEntity");
        NotifyPropertyChanged("SelectedDestinationEntity");
        NotifyPropertyChanged("IsMappingDocumentSelected");
        NotifyPropertyChanged("MappingCountText");
        NotifyPropertyChanged("RequirementCountText");
        NotifyPropertyChanged("ImageSelected");

        SaveCommand.RaiseCanExecuteChanged();
        DeleteMappingDocumentCommand.RaiseCanExecuteChanged();
        CancelCommand.RaiseCanExecuteChanged();
        MappingsCommand.RaiseCanExecuteChanged();
        RequirementsCommand.RaiseCanExecuteChanged();
        ImagesCommand.RaiseCanExecuteChanged();
      }
    }

    public bool IsMappingDocumentSelected
    {
      get
      {
        return _selectedMappingDocument != null;
      }
    }

    #endregion SelectedMappingDocument

    #region SelectedSourceEntity

    /// <summary>
    /// Reads and writes go to the selected document: with nothing selected, the getter returns null
    /// and the setter does nothing. A value with a non-empty EntityId is replaced by the proxy's
    /// copy. A null value is stored but not announced.
    /// </summary>
    public Entity SelectedSourceEntity
    {
      get
      {
        return SelectedMappingDocument == null ? null : SelectedMappingDocument.SourceEntity;
      }
      set
      {
        if (SelectedMappingDocument != null)
        {
          SelectedMappingDocument.SourceEntity = value;
          if (SelectedMappingDocument.SourceEntity != null)
          {
            if (SelectedMappingDocument.SourceEntity.EntityId != Guid.Empty)
            {
              SelectedMappingDocument.SourceEntity = _domainProxy.GetEntity(value.EntityId);
            }

            NotifyPropertyChanged("SelectedSourceEntity");
          }
        }
      }
    }

    #endregion SelectedSourceEntity

    #region SelectedDestinationEntity

    /// <summary>
    /// Choosing a destination reloads the document's Mappings for this document id and entity id,
    /// so the count label changes with it. A null destination is stored without reloading mappings
    /// or notifying.
    /// </summary>
    public Entity SelectedDestinationEntity
    {
      get
      {
        return SelectedMappingDocument == null ? null : SelectedMappingDocument.DestinationEntity;
      }
      set
      {
        if (SelectedMappingDocument != null)
        {
          SelectedMappingDocument.DestinationEntity = value;
          if (SelectedMappingDocument.DestinationEntity != null)
          {
            SelectedMappingDocument.Mappings = new ObservableCollection<Mapping>(_domainProxy.GetMappings(SelectedMappingDocument.MappingDocumentId, SelectedMappingDocument.DestinationEntity.EntityId));
            NotifyPropertyChanged("SelectedDestinationEntity");
            NotifyPropertyChanged("MappingCountText");
          }
        }
      }
    }

    /// <summary>
    /// Each call yields a new collection, which RefreshContexts relies on to keep the filter list
    /// and the context list apart.
    /// </summary>
    private ObservableCollection<Context> GetContextList()
    {
      var contexts = new ObservableCollection<Context>(_domainProxy.GetContexts());
      return contexts;
    }

    #endregion SelectedDestinationEntity

    #region Labels

    /// <summary>
    /// Null when nothing is selected, otherwise the mapping count passed through the format string.
    /// Both the selection setter and the destination setter announce it, because either can change
    /// the count.
    /// </summary>
    public string MappingCountText
    {
      get
      {
        string countText = null;

        if (SelectedMappingDocument != null)
        {
          var count = SelectedMappingDocument.Mappings.Count;
          countText = string.Format(Strings.MappingsTextFormat, count);
        }

        return countText;
      }
    }

    /// <summary>
    /// Here the requirement count is announced only by the selection setter.
    /// </summary>
    public string RequirementCountText
    {
      get
      {
        string countText = null;

        if (SelectedMappingDocument != null)
        {
          var count = SelectedMappingDocument.Requirements.Count;
          countText = string.Format(Strings.RequirementsTextFormat, count);
        }

        return countText;
      }
    }

    #endregion Labels

    #endregion Properties

    #region Events

    /// <summary>
    /// Any change on the selected document, such as IsDirty, can alter the entity bindings and
    /// whether Save, Cancel and the editors are allowed.
    /// </summary>
    private void MappingDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      NotifyPropertyChanged("SelectedSourceEntity");
      NotifyPropertyChanged("SelectedDestinationEntity");

      SaveCommand.RaiseCanExecuteChanged();
      CancelCommand.RaiseCanExecuteChanged();
      MappingsCommand.RaiseCanExecuteChanged();
      RequirementsCommand.RaiseCanExecuteChanged();
      ImagesCommand.RaiseCanExecuteChanged();
    }

    #endregion Events

    #region Overrides

    /// <summary>
    /// Every item is reported to the docking host as a document window, whatever item is passed.
    /// </summary>
    public override ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType GetDockingWindowItemType(object item)
    {
      return ActiproSoftware.Windows.Controls.Docking.DockingWindowItemType.Document;
    }

    #endregion Overrides

    #region IDataErrorInfo

    /// <summary>
    /// WPF bindings with validation call this for each property name. Only the two entity pickers
    /// are checked, and any other name yields null and removes a stored entry under that name. For
    /// example, when asked for "SelectedSourceEntity", a non-empty message from ValidateNotEmpty is
    /// stored under that key, while an empty or null one removes the key.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        string error = null;

        if (SelectedMappingDocument != null)
        {
          switch (columnName)
          {
            case "SelectedSourceEntity":
              error = SelectedMappingDocument.ValidateNotEmpty(columnName, SelectedSourceEntity);
              break;

            case "SelectedDestinationEntity":
              error = SelectedMappingDocument.ValidateNotEmpty(columnName, SelectedDestinationEntity);
              break;
          }

          if (!string.IsNullOrEmpty(error))
          {
            SelectedMappingDocument.PropertyErrors[columnName] = error;
          }
          else
          {
            SelectedMappingDocument.PropertyErrors.Remove(columnName);
          }

          NotifyPropertyChanged("Error");
        }
        // Raised even without a selection, because the editor commands depend on
        // HasPropertyErrors, which this indexer has just updated.
        MappingsCommand.RaiseCanExecuteChanged();
        RequirementsCommand.RaiseCanExecuteChanged();
        ImagesCommand.RaiseCanExecuteChanged();

        return error;
      }
    }

    /// <summary>
    /// Delegates to the selected document. The private setter ignores any assignment.
    /// </summary>
    public string Error
    {
      get
      {
        if (SelectedMappingDocument != null)
        {
          return SelectedMappingDocument.Error;
        }

        return null;
      }
      private set
      {
      }
    }

    /// <summary>
    /// Dereferences the selection without a check, so it needs a selected document. The editor
    /// commands check for one before calling it.
    /// </summary>
    public bool HasPropertyErrors
    {
      get
      {
        return (SelectedMappingDocument.PropertyErrors.Count > 0);
      }
    }

    #endregion IDataErrorInfo
  }
}
