using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using ActiproSoftware.Windows.Controls.Docking;

using TalteLio.Domain.Model;
using TalteLio.Contracts;
using TalteLio.Infrastructure;

namespace TalteLio.ModuleMain.ViewModels
{
    /// <summary>
    /// Document panel that reads the field definitions of a SOLR schema file and imports them, as
    /// the attributes of a new entity, into the selected context.
    /// </summary>
    public class ImportSchemaViewModel : DockingItemViewModelBase
    {
        private IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private string _fileName;
        private string _entityName;
        private Context _selectedContext;

        public ImportSchemaViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            UIServices.SetBusyState();

            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            ModelAttributes = new ObservableCollection<Domain.Model.Attribute>();

            SelectFileCommand = new DelegateCommand(SelectFile, CanSelectFile);
            ImportCommand = new DelegateCommand(Import, CanImport);
            CloseCommand = new DelegateCommand(base.Close, CanClose);

            ModelContexts = new ObservableCollection<Context>(_domainProxy.GetContexts());
            // The first context becomes the default target for Import.
            if (ModelContexts.Count > 0) { SelectedContext = ModelContexts[0]; }
        }

        #region Properties
        public ObservableCollection<Context> ModelContexts { get; set; }
        public ObservableCollection<Domain.Model.Attribute> ModelAttributes { get; set; }

        public Context SelectedContext
        {
            get { return _selectedContext; }
            set
            {
                _selectedContext = value;
                NotifyPropertyChanged("SelectedContext");
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Name of the entity Import creates; the schema's own name when it has one.
        /// </summary>
        public string EntityName
        {
            get { return _entityName; }
            set
            {
                _entityName = value;
                NotifyPropertyChanged("EntityName");
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand SelectFileCommand { get; set; }
        public DelegateCommand ImportCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        #endregion

        #region Public Methods

        public bool CanSelectFile()
        {
            return true;
        }

        public void SelectFile()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "Import SOLRDoc Schema";
            // The second pattern picks up managed-schema files, which have no .xml extension.
            dialog.Filter = "SOLR schema (schema.xml, managed-schema)|*.xml;managed-schema*|All files (*.*)|*.*";
            if (dialog.ShowDialog() == true)
            {
                FileName = dialog.FileName;
                ReadSchema();
            }
        }

        /// <summary>
        /// Each &lt;field&gt; of the schema becomes one attribute: its name, the model's data type
        /// of the same name (String when the model has none), required as MinOccurs 1 and
        /// multiValued as MaxOccurs 0 (unbounded).
        /// </summary>
        public void ReadSchema()
        {
            UIServices.SetBusyState();

            try
            {
                // Cleared before loading, so reading another file replaces the attributes instead
                // of appending to them.
                ModelAttributes.Clear();
                var schema = XDocument.Load(FileName);
                // The schema root's name attribute wins. Without it the file name minus its
                // extension is used, so schema.xml gives "schema" and managed-schema stays
                // "managed-schema".
                EntityName = (string)schema.Root.Attribute("name") ?? Path.GetFileNameWithoutExtension(FileName);
                // Descendants matches field elements at any depth, such as under a fields element,
                // but only by this exact unqualified name, so dynamicField and copyField entries
                // are not read.
                foreach (var field in schema.Root.Descendants("field"))
                {
                    var attribute = new Domain.Model.Attribute();
                    attribute.Name = (string)field.Attribute("name");
                    // FindDataType gives null only when the lookup throws HttpRequestException.
                    // Other errors from it, or from the String lookup, abort the read and reach
                    // the handlers below.
                    attribute.DataType = FindDataType((string)field.Attribute("type")) ?? _domainProxy.GetDataType(SystemDataType.String);
                    // A missing attribute casts to null and counts as false. A value that is not a
                    // valid boolean throws, and the fields read before it stay in ModelAttributes.
                    attribute.MinOccurs = (bool?)field.Attribute("required") == true ? 1 : 0;
                    attribute.MaxOccurs = (bool?)field.Attribute("multiValued") == true ? 0 : 1;
                    // Taken before Add, so numbering starts at 0 and follows document order: the
                    // third field gets 2.
                    attribute.OrderNumber = ModelAttributes.Count;
                    ModelAttributes.Add(attribute);
                }
                // Adding to the collection does not re-evaluate Import, and the EntityName setter
                // above raised it while the list was still empty, so it is raised again here.
                ImportCommand.RaiseCanExecuteChanged();
            }
            catch (UserException uex)
            {
                _eventAggregator.GetEvent<UserExceptionEvent>().Publish(uex);
            }
            catch (DataLayerException dlx)
            {
                _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dlx);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        public bool CanImport()
        {
            return ModelAttributes.Count > 0 && SelectedContext != null && !string.IsNullOrWhiteSpace(EntityName);
        }

        public void Import()
        {
            UIServices.SetBusyState();

            Entity schemaEntity = new Entity();
            schemaEntity.Name = EntityName;
            schemaEntity.Description = "Imported from " + FileName;
            // A SOLR document is a record of its own, so the entity is a root type.
            schemaEntity.IsRootType = true;

            try
            {
                schemaEntity.EntityFormat = _domainProxy.GetEntityFormat(EntityFormatType.Unspecified);
                schemaEntity.Context = SelectedContext;
                // The entity gets its own list, so clearing ModelAttributes on a later read does
                // not empty it. The Attribute objects themselves are shared.
                schemaEntity.Attributes = new ObservableCollection<Domain.Model.Attribute>(ModelAttributes.ToList());
                schemaEntity = _domainProxy.SaveEntity(schemaEntity);
                // MappingDocumentViewModel reloads its root entities on this event, which picks up
                // the new root-type entity. It ignores the payload text.
                _eventAggregator.GetEvent<MainModule.EntitiesChangedEvent>().Publish("Refreshed");
                _eventAggregator.GetEvent<NotificationEvent>().Publish("Save Succeeded");
            }
            catch (UserException uex)
            {
                _eventAggregator.GetEvent<UserExceptionEvent>().Publish(uex);
            }
            catch (DataLayerException dlx)
            {
                _eventAggregator.GetEvent<DataLayerExceptionEvent>().Publish(dlx);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        public bool CanClose()
        {
            return true;
        }
        #endregion

        #region Helpers
        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Document;
        }

        /// <summary>
        /// The model's data type named like the SOLR field type, or null when the server has none
        /// of that name.
        /// </summary>
        private DataType FindDataType(string solrType)
        {
            try
            {
                return _domainProxy.GetDataType(solrType);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
        #endregion
    }
}
