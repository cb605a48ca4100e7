/*
 * A bindable domain record whose equality, ordering and hash code all rest on SampleEntityId
 * alone. As a result, two instances with the same id compare and hash as equal, including two that
 * are both still at Guid.Empty. The text setters raise change notifications only for non-null
 * values. Content and FilePath each disable the other through the derived Is...Enabled flags.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace TalteLio.Domain.Model
{
	public class SampleEntity : UpdatedByBaseModel, IComparable, INoun
	{
		private Guid _sampleEntityId = Guid.Empty;
		public Guid SampleEntityId {
			get { return _sampleEntityId; }
			set { _sampleEntityId = value; }
		}

		private Guid _entityId;
		public virtual Guid EntityId {
			get { return _entityId; }
			set { _entityId = value; }
		}

		private Entity _entity;
		/// <summary>
		/// Excluded from data-contract serialization, while EntityId carries no such attribute.
		/// </summary>
		[IgnoreDataMember]
		public virtual Entity Entity {
			get { return _entity; }
			set { _entity = value; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value;
				// Assigning null stores it but raises no notification; Description, Content and
				// FilePath behave the same way.
				if (_name != null) {
					NotifyPropertyChanged("Name");
				}
			}
		}

		private string _description;
		public string Description {
			get { return _description; }
			set { _description = value;
				if (value != null)
				{
					NotifyPropertyChanged( "Description" );
				}
			}
		}

		private string _content;
		public string Content
		{
			get { return _content; }
			set
			{
				_content = value;
				if (value != null)
				{
					NotifyPropertyChanged("Content");
					// Content decides whether the file path may be edited, so that flag is
					// announced here as well.
					NotifyPropertyChanged( "IsSampleFilePathEnabled" );
				}
			}
		}

		private string _filePath;
		public string FilePath
		{
			get { return _filePath; }
			set
			{
				_filePath = value;
				if (_filePath != null)
				{
					NotifyPropertyChanged( "FilePath" );
					NotifyPropertyChanged( "IsSampleContentEnabled" );
				}
			}
		}

		public bool IsSampleContentEnabled
		{
			get
			{
				// For example, after FilePath = "a.txt" this returns false; an empty string counts
				// the same as null.
				return string.IsNullOrEmpty(FilePath);
			}
		}

		public bool IsSampleFilePathEnabled
		{
			get
			{
				return string.IsNullOrEmpty(Content);
			}
		}

		#region IComparable Members

		/// <summary>
		/// Ordering uses SampleEntityId alone; null sorts first. Any other argument that is not a
		/// SampleEntity throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null) return 1;
			if (obj is SampleEntity) {
				return SampleEntityId.CompareTo(((SampleEntity)obj).SampleEntityId);
			}
			throw new ArgumentException("Object type '" + obj.GetType().Name + "' is not a SampleEntity");
		}

		public override bool Equals(object obj)
		{
			if (obj is SampleEntity)
			{
				return SampleEntityId == ((SampleEntity)obj).SampleEntityId;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return SampleEntityId.GetHashCode();
		}

		#endregion
	}
}
