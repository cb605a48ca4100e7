using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using ActiproSoftware.Windows.Controls.Docking;
using Newtonsoft.Json.Linq;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using TalteLio.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace TalteLio.ModuleMain.ViewModels
{
    /// <summary>
    /// Keeps REST test endpoints for an entity: creates and edits the request (method, URL, media
    /// type and properties), performs it and shows the status and body that come back.
    /// </summary>
    public class TestRestInterfaceViewModel : DockingItemViewModelBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IDomainProxy _domainProxy;
        private ObservableCollection<Entity> _modelEntities;
        private ObservableCollection<TestEndpoint> _modelEndpoints;
        private Entity _selectedEntity;
        private TestEndpoint _selectedEndpoint;
        private string _responseStatus;
        private string _responseBody;

        #endregion

        #region Constructors

        /// <summary>
        /// Entities load at once and again on every EntitiesChangedEvent; the event's string
        /// payload is not used.
        /// </summary>
        public TestRestInterfaceViewModel(IEventAggregator eventAggregator, IDomainProxy domainProxy)
        {
            _eventAggregator = eventAggregator;
            _domainProxy = domainProxy;

            // CreateEndpoint takes the first entry, so a new endpoint starts as GET.
            ModelMethods = new ObservableCollection<string> { "GET", "POST", "PUT", "DELETE" };
            // Send turns a value without '/' into application/<value>, so these become
            // application/json and application/xml.
            ModelMediaTypes = new ObservableCollection<string> { "json", "xml" };

            // The commands must exist before Initialise runs, because the selection setters call
            // RaiseCanExecuteChanged on them.
            CreateEndpointCommand = new DelegateCommand(CreateEndpoint, CanCreateEndpoint);
            SaveCommand = new DelegateCommand(Save, CanSave);
            DeleteEndpointCommand = new DelegateCommand(DeleteEndpoint, CanDeleteEndpoint);
            SendCommand = new DelegateCommand(Send, CanSend);
            CloseCommand = new DelegateCommand(Close, CanClose);

            Initialise("");

            // The token is kept only in this local, so nothing here unsubscribes, and each publish
            // reloads the entity list.
            var entitiesSubscriptionToken = _eventAggregator
                .GetEvent<MainModule.EntitiesChangedEvent>()
                .Subscribe(Initialise);

            _eventAggregator.GetEvent<StatusChangedEvent>().Publish("Displaying REST Interface");
        }

        /// <summary>
        /// Selecting the first entity also reloads its endpoints. With no entities, both the
        /// selection and the endpoint list become empty.
        /// </summary>
        private void Initialise(string msg)
        {
            ModelEntities = new ObservableCollection<Entity>(_domainProxy.GetEntities());
            SelectedEntity = ModelEntities.Count > 0 ? ModelEntities[0] : null;
        }

        #endregion

        #region Get & Set

        public ObservableCollection<string> ModelMethods { get; set; }
        public ObservableCollection<string> ModelMediaTypes { get; set; }

        public ObservableCollection<Entity> ModelEntities
        {
            get { return _modelEntities; }
            set
            {
                _modelEntities = value;
                // A null list is stored but not announced, so a bound view keeps showing the
                // previous list.
                if (_modelEntities != null)
                {
                    NotifyPropertyChanged("ModelEntities");
                }
            }
        }

        public ObservableCollection<TestEndpoint> ModelEndpoints
        {
            get { return _modelEndpoints; }
            set
            {
                _modelEndpoints = value;
                if (_modelEndpoints != null)
                {
                    NotifyPropertyChanged("ModelEndpoints");
                }
            }
        }

        /// <summary>
        /// Choosing an entity loads its test endpoints.
        /// </summary>
        public Entity SelectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                _selectedEntity = value;
                NotifyPropertyChanged("SelectedEntity");
                CreateEndpointCommand.RaiseCanExecuteChanged();
                // Setting an entity, even the same one, refetches its endpoints and selects the
                // first, so unsaved endpoints drop out of the list.
                RefreshEndpoints();
            }
        }

        public TestEndpoint SelectedEndpoint
        {
            get { return _selectedEndpoint; }
            set
            {
                _selectedEndpoint = value;
                // An endpoint without properties gets an empty list the grid can add rows to.
                if (_selectedEndpoint != null && _selectedEndpoint.Properties == null)
                    _selectedEndpoint.Properties = new ObservableCollection<TestEndpointProperty>();
                NotifyPropertyChanged("SelectedEndpoint");

                // Save, Delete and Send all depend only on SelectedEndpoint being non-null.
                SaveCommand.RaiseCanExecuteChanged();
                DeleteEndpointCommand.RaiseCanExecuteChanged();
                SendCommand.RaiseCanExecuteChanged();
            }
        }

        public string ResponseStatus
        {
            get { return _responseStatus; }
            set
            {
                _responseStatus = value;
                NotifyPropertyChanged("ResponseStatus");
            }
        }

        public string ResponseBody
        {
            get { return _responseBody; }
            set
            {
                _responseBody = value;
                NotifyPropertyChanged("ResponseBody");
            }
        }

        public DelegateCommand CreateEndpointCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand DeleteEndpointCommand { get; set; }
        public DelegateCommand SendCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        public override DockingWindowItemType GetDockingWindowItemType(object item)
        {
            return DockingWindowItemType.Document;
        }

        #endregion

        #region Commands

        private bool CanCreateEndpoint()
        {
            return SelectedEntity != null;
        }

        /// <summary>
        /// The new endpoint is only added to the list; Save sends it to the server.
        /// </summary>
        private void CreateEndpoint()
        {
            // CanCreateEndpoint guarantees SelectedEntity is set here. TestEndpointId is not
            // assigned, so DeleteEndpoint treats the endpoint as unsaved.
            var endpoint = new TestEndpoint { EntityId = SelectedEntity.EntityId, Method = ModelMethods[0] };
            ModelEndpoints.Add(endpoint);
            SelectedEndpoint = endpoint;
        }

        public bool CanSave()
        {
            return SelectedEndpoint != null;
        }

        public void Save()
        {
            UIServices.SetBusyState();

            // Failures are published as events, not thrown. The specific catches must stay ahead
            // of catch (Exception).
            try
            {
                var savedEndpoint = _domainProxy.SaveTestEndpoint(SelectedEndpoint);
                RefreshEndpoints();
                // The reloaded list holds new instances, so the saved endpoint is found again by
                // id. With no match, the selection becomes null.
                SelectedEndpoint = ModelEndpoints.FirstOrDefault(x => x.TestEndpointId == savedEndpoint.TestEndpointId);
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

        public bool CanDeleteEndpoint()
        {
            return SelectedEndpoint != null;
        }

        public void DeleteEndpoint()
        {
            // Concatenating a null name gives just "Confirm Delete ".
            MessageBoxResult messageBoxResult = MessageBox.Show("Confirm Delete " + SelectedEndpoint.Name,
                "Delete Endpoint Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                UIServices.SetBusyState();

                try
                {
                    // An endpoint never saved exists only in this list.
                    if (SelectedEndpoint.TestEndpointId != Guid.Empty)
                    {
                        var deleted = _domainProxy.DeleteEndpoint(SelectedEndpoint);
                    }
                    // Refreshing selects the first remaining endpoint and also discards any other
                    // unsaved endpoints from the list.
                    RefreshEndpoints();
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

        public bool CanSend()
        {
            return SelectedEndpoint != null;
        }

        /// <summary>
        /// Performs the selected request. The properties go into the query string of a GET or
        /// DELETE, and otherwise into the body, as a JSON object or as XML elements under one named
        /// after the entity, as the media type says; the media type is also the one accepted back.
        /// </summary>
        public void Send()
        {
            UIServices.SetBusyState();

            try
            {
                var endpoint = SelectedEndpoint;
                // For example 'json' becomes 'application/json', while 'text/xml' is used
                // unchanged. A null MediaType throws here and is reported through ExceptionEvent.
                var mediaType = endpoint.MediaType.Contains("/") ? endpoint.MediaType : "application/" + endpoint.MediaType;
                // Rows with an empty name are left out of both the query string and the body.
                var properties = endpoint.Properties.Where(x => !string.IsNullOrEmpty(x.Name)).ToList();
                // An empty or null method falls back to GET.
                var method = new HttpMethod(string.IsNullOrEmpty(endpoint.Method) ? "GET" : endpoint.Method.ToUpperInvariant());
                var url = endpoint.Url;
                HttpContent content = null;

                if (method == HttpMethod.Get || method == HttpMethod.Delete)
                {
                    // Names and values are escaped, a null value becomes empty, and '&' extends an
                    // existing query. Name 'a b' and value '1' on '/x?y=2' give '/x?y=2&a%20b=1'.
                    if (properties.Count > 0)
                        url += (url.Contains("?") ? "&" : "?") + string.Join("&", properties.Select(x => Uri.EscapeDataString(x.Name) + "=" + Uri.EscapeDataString(x.Value ?? "")));
                }
                else
                {
                    // 'json' and 'application/json' both pick JSON, and every other type gets XML
                    // rooted at the selected entity's name. EncodeLocalName keeps spaces and
                    // similar characters from making invalid element names. Two rows with the same
                    // name make the JObject constructor throw.
                    var body = mediaType.EndsWith("json")
                        ? new JObject(properties.Select(x => new JProperty(x.Name, x.Value))).ToString()
                        : new XElement(XmlConvert.EncodeLocalName(SelectedEntity.Name), properties.Select(x => new XElement(XmlConvert.EncodeLocalName(x.Name), x.Value))).ToString();
                    content = new StringContent(body, Encoding.UTF8, mediaType);
                }

                var request = new HttpRequestMessage(method, url) { Content = content };
                // Accept asks for the same media type the body is sent as, including for GET and
                // DELETE.
                request.Headers.Accept.ParseAdd(mediaType);
                using (var client = new HttpClient())
                {
                    // Result blocks this thread until the response arrives. SendAsync does not
                    // check the status, so error codes are displayed rather than thrown.
                    var response = client.SendAsync(request).Result;
                    ResponseStatus = (int)response.StatusCode + " " + response.ReasonPhrase;
                    ResponseBody = response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                // Clearing both fields keeps an earlier response from showing after a failed send.
                ResponseStatus = null;
                ResponseBody = null;
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        public bool CanClose()
        {
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives an empty list rather than null when no entity is selected, so CreateEndpoint can
        /// always add to ModelEndpoints.
        /// </summary>
        private void RefreshEndpoints()
        {
            ModelEndpoints = SelectedEntity == null
                ? new ObservableCollection<TestEndpoint>()
                : new ObservableCollection<TestEndpoint>(_domainProxy.GetTestEndpoints(SelectedEntity.EntityId));
            // Setting SelectedEndpoint here also refreshes the Save, Delete and Send command
            // states.
            SelectedEndpoint = ModelEndpoints.Count > 0 ? ModelEndpoints[0] : null;
        }

        #endregion
    }
}
