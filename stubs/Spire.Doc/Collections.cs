// Stand-in for the Spire.Doc Word library: style collections (see Document.cs).
using System.Collections.ObjectModel;
using Spire.Doc.Documents;
using Spire.Doc.Interface;

namespace Spire.Doc.Collections
{
    public class StyleCollection : Collection<IStyle> { }

    public class ListStyleCollection : Collection<ListStyle> { }
}

namespace Spire.Doc.Interface
{
    public interface IStyle
    {
        string Name { get; set; }
    }
}

namespace Spire.Doc.Fields.Shapes
{
    // The publishers import this namespace but use nothing from it.
    internal static class ShapesNamespace { }
}
