// The licence key a LicenseWrapper hands out, held until it is released.
namespace EmbeddedAssemblies
{
    internal class ByteStorage
    {
        internal string Key { get; private set; }

        /// <summary>Forgets the key; reads after this give null.</summary>
        internal void Release()
        {
            Key = null;
        }
    }
}
