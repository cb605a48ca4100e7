namespace CryptoKeys
{
    /// <summary>Where a SessionState keeps its bytes, and the encoded text its envelope arrives as.</summary>
    internal interface IStateStorage
    {
        string Encoded { get; }
        void SetDecoded(byte[] data);
        bool TrySave(byte[] data);
        byte[] Load();
    }
}
