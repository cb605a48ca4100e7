/*
 * Defines two entity classes: one maps a database vendor and a data type to a vendor-specific type
 * name through id and navigation pairs, the other describes a document kind compared by id alone.
 */
namespace TalteLio.Domain.Model
{
	using System;

	public class DbVendorDataType
	{
		public DbVendorDataType()
		{
		}

		public int Id { get; set; }
		public int DbVendorId { get; set; }
		public DbVendor DbVendor { get; set; }
		public Guid DataTypeId { get; set; }
		public DataType DataType { get; set; }
		public string VendorDataType { get; set; }
	}

	public class DocumentType
	{
		public DocumentType()
		{
		}

		public int DocumentTypeId { get; set; }
		public string Name { get; set; }
		public string FilenameExtension { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;
			// Name and extension are ignored, and the exact type check means a derived instance
			// never equals a base one.
			return DocumentTypeId == ((DocumentType)obj).DocumentTypeId;
		}

		public override int GetHashCode()
		{
			return DocumentTypeId.GetHashCode();
		}
	}
}
