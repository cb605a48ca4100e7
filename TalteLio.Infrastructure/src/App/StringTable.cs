// Accessor of the assembly's hidden strings. The table these ids index is not shipped with the
// source, so no string can be read: every id reads as absent (null). Nothing here decodes anything.
namespace App
{
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            return null;
        }

        internal static string GetString(int id)
        {
            return null;
        }
    }
}
