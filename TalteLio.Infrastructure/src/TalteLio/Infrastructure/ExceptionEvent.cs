namespace TalteLio.Infrastructure
{
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Carries an unexpected error; the shell shows it in the error dialog.
    /// </summary>
    public class ExceptionEvent : CompositePresentationEvent<System.Exception>
    {
    }
}
