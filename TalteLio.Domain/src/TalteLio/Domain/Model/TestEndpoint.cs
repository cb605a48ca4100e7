/*
 * Holds a named endpoint's URL, method, media type and property collection, linked to an Entity
 * both by EntityId and by reference. The id, name and EntityId setters raise no change
 * notification, while the other setters always do.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace TalteLio.Domain.Model
{
	public class TestEndpoint : UpdatedByBaseModel, INoun
	{
		private Guid _testEndpointId = Guid.Empty;
		public Guid TestEndpointId {
			get { return _testEndpointId; }
			set { _testEndpointId = value; }
		}

		private string _name;
		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		private Guid _entityId;
		public Guid EntityId {
			get { return _entityId; }
			set { _entityId = value; }
		}

		private Entity _entity;
		/// <summary>
		/// Setting Entity does not update EntityId; the two are stored separately.
		/// </summary>
		public Entity Entity
		{
			get { return _entity; }
			set { 
				_entity = value;
				NotifyPropertyChanged("Entity");
			}
		}

		private string _url;
		public string Url
		{
			get { return _url; }
			set { 
				_url = value;
				NotifyPropertyChanged("Url");
			}
		}

		private string _method;
		public string Method
		{
			get { return _method; }
			set
			{
				_method = value;
				NotifyPropertyChanged("Method");
			}
		}

		/// <summary>
		/// Defaults to "json" until assigned.
		/// </summary>
		private string _mediaType = "json";
		public string MediaType
		{
			get { return _mediaType; }
			set
			{
				_mediaType = value;
				NotifyPropertyChanged("MediaType");
			}
		}

		/// <summary>
		/// Null until assigned, so a collection must be set here before items are added.
		/// </summary>
		private ObservableCollection<TestEndpointProperty> _properties;
		public ObservableCollection<TestEndpointProperty> Properties {
			get{ return _properties; }
			set
			{
				_properties = value;
				// As with the other setters here, a null collection is announced too.
				NotifyPropertyChanged("Properties");
			}
		}
	}
}
