// Accessor of the assembly's hidden numbers. The table these ids index is not shipped with the
// source, and a number has no absent value, so every read throws naming its id.
using System;

namespace App
{
    internal static class ConstantPool
    {
        internal static int GetInt(int id)
        {
            throw Missing(id);
        }

        internal static double GetDouble(int id)
        {
            throw Missing(id);
        }

        private static InvalidOperationException Missing(int id)
        {
            return new InvalidOperationException("Hidden numeric constant " + id + " is not available: its table is not shipped.");
        }
    }
}
