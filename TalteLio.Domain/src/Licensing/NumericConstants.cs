// Accessor of the assembly's hidden numbers. The table these ids index is not shipped with the
// source, and a number has no absent value, so every read throws naming its id.
using System;

namespace Licensing
{
    internal static class NumericConstants
    {
        internal static int ReadInt32(int id)
        {
            throw Missing(id);
        }

        internal static double ReadDouble(int id)
        {
            throw Missing(id);
        }

        /// <summary>Fills <paramref name="target"/> from the hidden bytes stored under <paramref name="id"/>.</summary>
        internal static void CopyPrefixedBytes(byte[] target, int id)
        {
            throw Missing(id);
        }

        private static InvalidOperationException Missing(int id)
        {
            return new InvalidOperationException("Hidden numeric constant " + id + " is not available: its table is not shipped.");
        }
    }
}
