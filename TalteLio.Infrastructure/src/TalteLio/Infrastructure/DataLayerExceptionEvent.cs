namespace TalteLio.Infrastructure
{
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Carries an error raised by the data layer; the shell shows it in the error dialog.
    /// </summary>
    public class DataLayerExceptionEvent : CompositePresentationEvent<TalteLio.Domain.Model.DataLayerException>
    {
    }
}
