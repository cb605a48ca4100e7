using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using ActiproSoftware.Windows.Controls.Docking;
using TalteLio.Domain.Model;
using TalteLio.Contracts;
using TalteLio.Infrastructure;

namespace TalteLio.ModuleMain.ViewModels
{
    public partial class MappingImagesViewModel : DockingItemViewModelBase
    {
        #region Fields and Constructor

        private MappingDocument _mappingDocument;
        private List<Image> _deletedImages;
        private ObservableCollection<Image> _selectableImages;
        private Image _selectedImage;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;

        public MappingImagesViewModel(IEventAggregator eventAggregator, Guid mappingDocumentId, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            // Build the commands
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;
            SaveCommand = new DelegateCommand(Save, CanSave);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            CloseCommand = new DelegateCommand(Close, CanClose);
            AddCommand = new DelegateCommand(AddImage, CanAddImage);
            RemoveCommand = new DelegateCommand(RemoveImage, CanRemoveImage);

            // Subscribe to the eventaggregator so I can keep my lists up to date
            var requirementsSubscriptionToken = _eventAggregator.GetEvent<MainModule.RequirementsChangedEvent>().Subscribe(RefreshImages);
            var mappingDocumentsSubscriptionToken = _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Subscribe(RefreshImages);

            // Initialise the screen
            Initialise(mappingDocumentId);
        }

        /// <summary>
        /// Loads the document and the images of its context, selecting the document's own
        /// screenshot; also used by Save, Cancel and Remove to redraw from the stored values.
        /// </summary>
        private void Initialise(Guid mappingDocumentId)
        {
            MappingDocument = _domainProxy.GetMappingDocument(mappingDocumentId);
            Title = _mappingDocument.Name + " - Screenshot";
            _deletedImages = new List<Image>();

            RefreshImages("");
            SelectedImage = SelectableImages.FirstOrDefault(x => x.ImageId == _mappingDocument.ImageId);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Select a screenshot for the mapping document.");
        }

        #endregion
        #region Properties

        public DelegateCommand SaveCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        public DelegateCommand AddCommand { get; set; }

        public DelegateCommand RemoveCommand { get; set; }

        #endregion
        #region Event Driven Methods

        /// <summary>
        /// This method is launched whenever I receive a RequirementsChangedEvent or a MappingDocumentsChangedEvent notification
        /// </summary>
        /// <param name="msg"></param>
        private void RefreshImages(string msg)
        {
            // Both subscribed events land here and the message text is ignored; MappingDocument
            // must already be set, since its ContextId picks the images to load.
            SelectableImages = new ObservableCollection<Image>(_domainProxy.GetImages(MappingDocument.ContextId));
        }

        #endregion
        #region Data Items

        public MappingDocument MappingDocument
        {
            get { return _mappingDocument; }
            set
            {
                _mappingDocument = value;
                if (_mappingDocument != null)
                {
                    NotifyPropertyChanged("MappingDocument");
                }
            }
        }

        public ObservableCollection<Image> SelectableImages
        {
            get { return _selectableImages; }
            set
            {
                _selectableImages = value;
                // Assigning null raises no change notification.
                if (_selectableImages != null)
                {
                    NotifyPropertyChanged("SelectableImages");
                }
            }
        }

        public Image SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                _selectedImage = value;
                NotifyPropertyChanged("SelectedImage");
                RemoveCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion
        #region Save Logic

        private bool CanSave()
        {
            return true;
        }

        private void Save()
        {
            Guid mappingDocumentId;

            // First, save the document
            try
            {
                UIServices.SetBusyState();
                // The id is captured before saving so that the final Initialise uses the id the
                // save started with, even if the re-initialise replaces _mappingDocument.
                mappingDocumentId = _mappingDocument.MappingDocumentId;

                // Set the ImageId, and the Image, whose id the server takes for the key
                _mappingDocument.Image = SelectedImage;
                if (SelectedImage != null)
                {
                    _mappingDocument.ImageId = SelectedImage.ImageId;
                }
                else
                {
                    // With no selection the document's ImageId is cleared, which detaches any
                    // screenshot on save.
                    _mappingDocument.ImageId = null;
                }

                // Now save; with no selection there is no image to store, only the detached document
                if (SelectedImage != null)
                {
                    var savedImage = _domainProxy.SaveImage(SelectedImage);
                }
                // The image is saved first and the document second, after ImageId has been set
                // from the current selection.
                var result = _domainProxy.SaveMappingDocument(_mappingDocument);

                // Re-Initialise the screen from the saved values, so we get the timestamps correct.
                Initialise(_mappingDocument.MappingDocumentId);

                // Notify all views that they should refresh any visible versions of this mapping document
                _eventAggregator.GetEvent<MainModule.MappingDocumentsChangedEvent>().Publish("Mapping Doc Changed");

                // Notify the eventhandler that the save was successful
                _eventAggregator.GetEvent<NotificationEvent>().Publish("The screenshot was SUCCESSFULLY SAVED");

                // Finally, bring back the appropriate Mapping Documents into the controls and display it
                Initialise(mappingDocumentId);
            }
            catch (Exception ex)
            {
                // Any failure is only published, not rethrown, and steps that already ran, such as
                // SaveImage, stay done.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        #endregion
        #region Cancel Logic

        private bool CanCancel()
        {
            return true;
        }

        // Just redraws the screen from the original values passed into it.
        private void Cancel()
        {
            // Reloading from the stored document discards any unsaved selection.
            Initialise(_mappingDocument.MappingDocumentId);
        }

        #endregion
        #region Other Command Actions

        private bool CanClose()
        {
            return true;
        }

        private bool CanAddImage()
        {
            return true;
        }

        /// <summary>
        /// Reads a picture file into a new image of the document's context and selects it; Save
        /// stores it. It gets its id here, because Save copies the selection's id into the
        /// document before the image is stored.
        /// </summary>
        private void AddImage()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp" };
            if (dialog.ShowDialog() == true)
            {
                var image = new Image
                {
                    ImageId = Guid.NewGuid(),
                    ContextId = _mappingDocument.ContextId,
                    Name = System.IO.Path.GetFileName(dialog.FileName),
                    Data = System.IO.File.ReadAllBytes(dialog.FileName)
                };
                SelectableImages.Add(image);
                SelectedImage = image;
            }
        }

        private bool CanRemoveImage()
        {
            // Remove is only enabled while an image is selected.
            if (_selectedImage != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // There is no soft-delete mechanism for images.
        private void RemoveImage()
        {
            // The delete result is not checked, and the screen is reloaded either way.
            bool deleteIsSuccessful = _domainProxy.DeleteImage(SelectedImage);
            Initialise(MappingDocument.MappingDocumentId);
        }

        #endregion
        #region Docking Window Item Methods

        /// <summary>
        /// This always returns Tool, whatever item is passed, so the host docks this panel as a
        /// tool window.
        /// </summary>
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Tool;
        }

        #endregion
    }
}
