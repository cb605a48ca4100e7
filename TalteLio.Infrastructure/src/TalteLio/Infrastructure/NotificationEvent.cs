namespace TalteLio.Infrastructure
{
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Carries a message the shell shows in a dialog.
    /// </summary>
    public class NotificationEvent : CompositePresentationEvent<string>
    {
    }
}
