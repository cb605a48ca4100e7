/*
 * Backs a docking tool window that writes a chosen mapping document out as an Excel or Word
 * specification file. Construction loads the mapping documents and document types from the domain
 * proxy and picks defaults. Selecting a mapping document resets the working PublishedDocument and
 * loads its version history. The user picks an output path with SelectFilename. Draft writes the
 * file from the saved history plus an unsaved DRAFT entry, while Publish first saves a new version
 * and then writes the file. Failures from the proxy or the publishers are sent on the event
 * aggregator instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using TalteLio.Services.Publishers;
using ActiproSoftware.Windows.Controls.Docking;
using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.ModuleMain.ViewModels
{
    public partial class PublishViewModel : DockingItemViewModelBase
    {
        #region Private fields

            /// <summary>
            /// Carries status text, completion notices and every caught exception out of this view
            /// model. It is assigned only in the constructor, although it is not marked readonly.
            /// </summary>
            IEventAggregator _eventAggregator;
            readonly IDomainProxy _domainProxy;
            /// <summary>
            /// Backing field for SelectedMappingDocument. RefreshPublishHistory reads the id from
            /// this field after checking the property.
            /// </summary>
            MappingDocument _selectedMappingDocument;
            /// <summary>
            /// Working document that the commands test and the view edits. Publish replaces it with
            /// the instance returned by SavePublishVersion.
            /// </summary>
            PublishedDocument _publishDocument;
            ObservableCollection<MappingDocument> _modelMappingDocuments;
            ObservableCollection<DocumentType> _modelDocumentTypes;
            ObservableCollection<IPublishedItem> _publishedDocumentHistory;

        #endregion Private fields

        #region Constructors

            public PublishViewModel(
                IEventAggregator eventAggregator,
                IDomainProxy domainProxy)
            {
                _eventAggregator = eventAggregator;
                _domainProxy = domainProxy;

                // The commands must exist before Initialise runs. Initialise can set
                // SelectedMappingDocument, whose setter calls RaiseCanExecuteChanged on three of
                // these commands and would fail on a null command.
                PublishCommand = new DelegateCommand(Publish, CanPublish);
                DraftCommand = new DelegateCommand(Draft, CanDraft);
                CloseCommand = new DelegateCommand(this.Close, this.CanClose);
                SelectFilenameCommand = new DelegateCommand(SelectFilename, CanSelectFilename);

                Initialise();

                // Sent only after loading, so the status appears even when a refresh failed and
                // reported its own exception.
                _eventAggregator.GetEvent<StatusChangedEvent>().Publish("New Publish Document");
            }

        #endregion Constructors

        #region Command bindings

            public DelegateCommand PublishCommand { get; set; }
            public DelegateCommand DraftCommand { get; set; }
            public DelegateCommand CloseCommand { get; set; }
            public DelegateCommand SelectFilenameCommand { get; set; }

        #endregion Command bindings

        #region Private methods
            /// <summary>
            /// The working document is created before either refresh, because the
            /// SelectedMappingDocument setter and RefreshDocumentTypes both write into it.
            /// </summary>
            private void Initialise()
            {
                _publishDocument = new PublishedDocument();

                // CanDraft and CanPublish depend on the file name and version name, so any edit
                // to the document re-evaluates both commands.
                _publishDocument.PropertyChanged += PublishDocument_PropertyChanged;

                // Loading mapping documents can select one, which in turn resets the working
                // document and loads its history during construction.
                RefreshMappingDocuments(string.Empty);

                RefreshDocumentTypes(string.Empty);
            }

            private void PublishDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                this.DraftCommand.RaiseCanExecuteChanged();
                this.PublishCommand.RaiseCanExecuteChanged();
            }

            /// <summary>
            /// Replaces the whole list from the proxy. With three documents the one at index 1 is
            /// selected. With a single document nothing is selected, so SelectFilename stays
            /// disabled until the user chooses one.
            /// </summary>
            private void RefreshMappingDocuments(string msg)
            {
                try
                {
                    this.ModelMappingDocuments = new ObservableCollection<MappingDocument>(_domainProxy.GetMappingDocuments());

                    if (this.ModelMappingDocuments.Count > 1)
                    {
                        this.SelectedMappingDocument = this.ModelMappingDocuments[1];
                    }
                }
                catch (Exception ex)
                {
                    // On failure the list keeps its earlier value, which is null on the first
                    // call, and no selection is made.
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                }
            }

            private void RefreshDocumentTypes(string msg)
            {
                try
                {
                    this.ModelDocumentTypes = new ObservableCollection<DocumentType>(_domainProxy.GetDocumentTypes());

                    // The document type chosen here is the second entry when two or more exist,
                    // or the only one. With none, DocumentType stays as the new document left it.
                    if (this.ModelDocumentTypes != null)
                        if (this.ModelDocumentTypes.Count > 0)
                        {
                            // Worked example: with three types, Min(1, 2) picks index 1. With one
                            // type, Min(1, 0) picks index 0.
                            this.PublishDocument.DocumentType = this.ModelDocumentTypes[Math.Min(1, this.ModelDocumentTypes.Count - 1)];
                        }
                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                }
            }

            /// <summary>
            /// Without a selected mapping document the history collection is left as it was rather
            /// than cleared.
            /// </summary>
            private void RefreshPublishHistory()
            {
                try
                {
                    if (this.SelectedMappingDocument != null)
                        this.PublishedDocumentHistory = new ObservableCollection<IPublishedItem>(_domainProxy.GetPublishedDocumentHistory(_selectedMappingDocument.MappingDocumentId));
                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                }
            }

        #endregion Private methods

        #region Public properties

            /// <summary>
            /// Like the other collection setters, assigning null stores the null but raises no
            /// change notice, so bound views keep showing the previous list.
            /// </summary>
            public ObservableCollection<MappingDocument> ModelMappingDocuments
            {
                get { return _modelMappingDocuments; }
                set
                {
                    _modelMappingDocuments = value;
                    if (_modelMappingDocuments != null)
                        this.NotifyPropertyChanged("ModelMappingDocuments");
                }
            }

            public ObservableCollection<DocumentType> ModelDocumentTypes
            {
                get { return _modelDocumentTypes; }
                set
                {
                    _modelDocumentTypes = value;
                    if (_modelDocumentTypes != null)
                        this.NotifyPropertyChanged("ModelDocumentTypes");
                }
            }

            public ObservableCollection<IPublishedItem> PublishedDocumentHistory
            {
                get { return _publishedDocumentHistory; }
                set
                {
                    _publishedDocumentHistory = value;
                    if (_publishedDocumentHistory != null)
                        this.NotifyPropertyChanged("PublishedDocumentHistory");
                }
            }

            /// <summary>
            /// A null selection, or one with an empty id, skips the reset. The working document
            /// then keeps the mapping id and history from the earlier selection.
            /// </summary>
            public MappingDocument SelectedMappingDocument
            {
                get { return _selectedMappingDocument; }
                set
                {
                    _selectedMappingDocument = value;
                    if (_selectedMappingDocument != null)
                        if (_selectedMappingDocument.MappingDocumentId != Guid.Empty)
                        {
                            InitialisePublishDocument(_selectedMappingDocument);
                        }

                    this.NotifyPropertyChanged("SelectedMappingDocument");
                    // Command state is re-evaluated on every assignment, including when the
                    // selection is cleared.
                    this.DraftCommand.RaiseCanExecuteChanged();
                    this.PublishCommand.RaiseCanExecuteChanged();
                    this.SelectFilenameCommand.RaiseCanExecuteChanged();
                }
            }

            public PublishedDocument PublishDocument
            {
                get { return _publishDocument; }
                set
                {
                    _publishDocument = value;
                    this.NotifyPropertyChanged("PublishDocument");
                }
            }

            /// <summary>
            /// Updates the existing instance in place rather than replacing it. This keeps the
            /// PropertyChanged handler attached and leaves the chosen DocumentType and
            /// DocumentFileName across selection changes, while the version name and description
            /// are cleared for the new selection.
            /// </summary>
            private void InitialisePublishDocument(MappingDocument doc)
            {
                _publishDocument.MappingDocumentId = doc.MappingDocumentId;
                _publishDocument.ItemLastUpdated = doc.LastUpdated;
                _publishDocument.VersionName = String.Empty;
                _publishDocument.VersionDescription = String.Empty;
                
                RefreshPublishHistory();
            }

        #endregion Public properties

        #region Command implementations

            /// <summary>
            /// A draft is never saved, so unlike CanPublish it needs no version name, only a
            /// mapping id and an output file name.
            /// </summary>
            public bool CanDraft()
            {
                return _publishDocument.MappingDocumentId != Guid.Empty
                    && string.IsNullOrEmpty(_publishDocument.DocumentFileName) == false;
            }

            /// <summary>
            /// Reloads the mapping document from the proxy by the working document's id instead of
            /// using SelectedMappingDocument, so the file reflects the stored data.
            /// </summary>
            public void Draft()
            {
                UIServices.SetBusyState();

                MappingDocument mappingDoc;
                List<Attribute> sourceAttributes;
                List<Attribute> destinationAttributes;
                Image image;
                List<IPublishedItem> versions;

                try
                {
                    mappingDoc = _domainProxy.GetMappingDocument(this.PublishDocument.MappingDocumentId);

                    sourceAttributes = _domainProxy.GetEntityAttributesTree(mappingDoc.SourceEntityId);
                    destinationAttributes = _domainProxy.GetEntityAttributesTree(mappingDoc.DestinationEntityId);

                    image = null;
                    // ImageId is nullable. Only the Word publisher takes the image, so for Excel
                    // the fetched image goes unused.
                    if (mappingDoc.ImageId != null)
                        image = _domainProxy.GetImage(mappingDoc.ImageId.Value);

                    versions = _domainProxy.GetPublishedDocumentHistory(this.PublishDocument.MappingDocumentId);

                    // The DRAFT entry is added only to this local list handed to the publisher.
                    // Nothing is saved, and PublishedDocumentHistory in the view is not changed.
                    versions.Add(new PublishedDocument { VersionDescription = "DRAFT" });

                    // The output format is chosen by the type's name: exactly "Excel", or any name
                    // beginning with "Word". Any other name matches neither branch, so no file is
                    // written and no notice is sent.
                    if (this.PublishDocument.DocumentType.Name == "Excel")
                    {
                        ExcelMappingDocPublisher excelpub = new ExcelMappingDocPublisher(PublishDocument.DocumentFileName
                                                                                       , mappingDoc
                                                                                       , sourceAttributes
                                                                                       , destinationAttributes
                                                                                       , versions
                                                                                       );
                        excelpub.PublishSpec();
                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Publish Complete");

                        // Excel output is opened through a static helper by file name, while the
                        // Word publisher opens its own output.
                        ExcelPublisher.OpenBook(this.PublishDocument.DocumentFileName);
                    }
                    else if (PublishDocument.DocumentType.Name.StartsWith("Word"))
                    {
                        WordMappingDocPublisher wordpub = new WordMappingDocPublisher(PublishDocument.DocumentFileName
                                                                                    , mappingDoc
                                                                                    , sourceAttributes
                                                                                    , destinationAttributes
                                                                                    , versions
                                                                                    , image
                                                                                    );
                        // The Word publisher receives the full type name, so different "Word..."
                        // types can be distinguished inside it.
                        wordpub.PublishSpec(PublishDocument.DocumentType.Name);
                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Publish Complete");
                        wordpub.OpenBook();
                    }
                }
                catch (UserException userException)
                {
                    _eventAggregator.GetEvent<UserExceptionEvent>().Publish(userException);
                }
                catch (DataLayerException dataLayerException)
                {
                    string validationErrors = dataLayerException.ValidationError;
                    string dbErrors = dataLayerException.InnerException.Message;
                    _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dataLayerException);
                }
                catch (Exception exception)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(exception);
                }
            }

            /// <summary>
            /// Publishing saves a named version, so a version name is required in addition to what
            /// CanDraft checks.
            /// </summary>
            public bool CanPublish()
            {
                return  _publishDocument.MappingDocumentId != Guid.Empty
                    && string.IsNullOrEmpty(_publishDocument.DocumentFileName) == false
                    && string.IsNullOrEmpty(_publishDocument.VersionName) == false;
            }

            public void Publish()
            {
                UIServices.SetBusyState();

                MappingDocument mappingDoc;
                List<Attribute> sourceAttributes;
                List<Attribute> destinationAttributes;
                Image image;
                List<IPublishedItem> versions;

                try
                {
                    mappingDoc = _domainProxy.GetMappingDocument(this.PublishDocument.MappingDocumentId);

                    sourceAttributes = _domainProxy.GetEntityAttributesTree(mappingDoc.SourceEntityId);
                    destinationAttributes = _domainProxy.GetEntityAttributesTree(mappingDoc.DestinationEntityId);

                    image = null;
                    if (mappingDoc.ImageId != null)
                        image = _domainProxy.GetImage(mappingDoc.ImageId.Value);

                    // The version is saved before the history is read, so the list handed to the
                    // publisher already holds the new version. The saved instance replaces the
                    // working document, and the view and the commands follow it from now on.
                    PublishDocument = _domainProxy.SavePublishVersion(_publishDocument);
                    _publishDocument.PropertyChanged += PublishDocument_PropertyChanged;
                    // The history is read after the save, so it already includes the version that
                    // was just published.
                    versions = _domainProxy.GetPublishedDocumentHistory(this.PublishDocument.MappingDocumentId);
                    // The view's history is refreshed here, before the file is written. It
                    // therefore shows the new version even if the publisher below fails.
                    this.PublishedDocumentHistory = new ObservableCollection<IPublishedItem>(versions);

                    if (this.PublishDocument.DocumentType.Name == "Excel")
                    {
                        ExcelMappingDocPublisher excelpub = new ExcelMappingDocPublisher(PublishDocument.DocumentFileName
                                                                                       , mappingDoc
                                                                                       , sourceAttributes
                                                                                       , destinationAttributes
                                                                                       , versions
                                                                                       );
                        excelpub.PublishSpec();
                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Publish Complete");

                        // Happens after the completion notice, so the notice is sent even if
                        // opening the workbook then throws.
                        ExcelPublisher.OpenBook(this.PublishDocument.DocumentFileName);
                    }
                    else if (PublishDocument.DocumentType.Name.StartsWith("Word"))
                    {
                        WordMappingDocPublisher wordpub = new WordMappingDocPublisher(PublishDocument.DocumentFileName
                                                                                    , mappingDoc
                                                                                    , sourceAttributes
                                                                                    , destinationAttributes
                                                                                    , versions
                                                                                    , image
                                                                                    );
                        wordpub.PublishSpec(PublishDocument.DocumentType.Name);
                        _eventAggregator.GetEvent<NotificationEvent>().Publish("Publish Complete");
                        wordpub.OpenBook();
                    }
                }
                catch (UserException userException)
                {
                    _eventAggregator.GetEvent<UserExceptionEvent>().Publish(userException);
                }
                catch (DataLayerException dataLayerException)
                {
                    string validationErrors = dataLayerException.ValidationError;
                    string dbErrors = dataLayerException.InnerException.Message;
                    _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dataLayerException);
                }
                catch (Exception exception)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(exception);
                }
            }

            /// <summary>
            /// SelectFilename reads SelectedMappingDocument.Name, so the command is offered only
            /// when a mapping document is selected.
            /// </summary>
            public bool CanSelectFilename()
            {
                return this.SelectedMappingDocument != null;
            }

            /// <summary>
            /// Asks where to write the document, with the extension of the selected document type.
            /// </summary>
            public void SelectFilename()
            {
                // Worked example: a type named "Excel" with extension ".xlsx" and a document named
                // "Orders" suggest "Orders.xlsx" with the filter "Excel (*.xlsx)|*.xlsx".
                var extension = this.PublishDocument.DocumentType.FilenameExtension;
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = this.SelectedMappingDocument.Name + extension,
                    DefaultExt = extension,
                    Filter = this.PublishDocument.DocumentType.Name + " (*" + extension + ")|*" + extension
                };
                // ShowDialog returns a nullable bool. Cancel or closing the dialog gives a value
                // other than true, which leaves the stored file name unchanged.
                if (dialog.ShowDialog() == true)
                {
                    this.PublishDocument.DocumentFileName = dialog.FileName;
                    this.DraftCommand.RaiseCanExecuteChanged();
                }
            }

            /// <summary>
            /// The window can always be closed. No unsaved-state check is made.
            /// </summary>
            public bool CanClose()
            {
                return true;
            }

        #endregion Command implementations

        #region Overridden inherited methods
            /// <summary>
            /// The item argument is ignored. Every item is reported as a Tool.
            /// </summary>
            public override DockingWindowItemType GetDockingWindowItemType(object item)
            {
                return DockingWindowItemType.Tool;
            }
        #endregion Overridden inherited methods
    }
}
