// Accessor of the assembly's hidden numbers. The table these ids index is not shipped with the
// source, and a number has no absent value, so every read throws naming its id.
using System;

namespace CryptoKeys
{
    internal static class NumberTable
    {
        internal static int Get(int id)
        {
            throw new InvalidOperationException("Hidden numeric constant " + id + " is not available: its table is not shipped.");
        }
    }
}
