namespace TalteLio.Infrastructure
{
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Carries the text the shell shows in its status bar.
    /// </summary>
    public class StatusChangedEvent : CompositePresentationEvent<string>
    {
    }
}
