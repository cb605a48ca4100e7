namespace TalteLio.Contracts
{
    /// <summary>
    /// Writes a specification document.
    /// </summary>
    public interface IPublisher
    {
        void PublishSpec();
    }
}
