/*
 * Shared domain vocabulary: enums for attribute direction, database vendor, database object kind
 * and message severity, string constants for entity formats and statuses, and interfaces for
 * named, context-bound and versioned published items.
 */
using System;

namespace TalteLio.Domain.Model
{
  public enum AttributeDirection
  {
    Input,
    Output,
    InOut
  }
  public enum DBVendor
  {
    SQLServer,
    Oracle,
    MYSQL
  }
  public enum DbObjectType
  {
    Table,
    View,
    StoredProcedure
  }
  /// <summary>
  /// These are strings rather than enum members, so stored values are display text such as
  /// "Delimited text" with its space, and == comparisons are ordinal and case-sensitive.
  /// </summary>
  public static class EntityFormatType
  {
    public const string Unspecified = "Unspecified";
    public const string Binary = "Binary";
    public const string DelimitedText = "Delimited text";
    public const string FixedWidthText = "Fixed-width text";
    public const string Xml = "Xml";
    public const string Json = "Json";
    public const string DbObject = "DBObject";
  }
  public enum ErrorType
  {
    Notification,
    Warning,
    Error
  }
  /// <summary>
  /// With no access modifier this interface is internal, visible only inside this assembly, unlike
  /// the public interfaces beside it.
  /// </summary>
  interface IDataType
  {
    String Name { get; set; }
  }
  public interface INoun
  {
    string Name { get; set; }
  }
  /// <summary>
  /// The interface itself does not keep ContextId and Context in agreement; implementers must.
  /// </summary>
  public interface INounAndContext : INoun
  {
    Guid ContextId { get; set; }
    Context Context { get; set; }
  }
  public interface IPublishedItem
  {
    int Version { get; set; }
    int DocumentTypeId { get; set; }
    DocumentType DocumentType { get; set; }
    string DocumentFileName { get; set; }
    string VersionName { get; set; }
    string VersionDescription { get; set; }
    DateTime LastUpdated { get; set; }
    Guid UpdatedById { get; set; }
  }
  public static class Status
  {
    public const string Ready = "Ready";
    public const string Saved = "Saved";
  }
}
