/*
 * Defines a Prism event-aggregator event whose payload is a string.
 */
namespace TalteLio.Infrastructure
{
    using Microsoft.Practices.Prism.Events;

    public class NavigationCompletedEvent : CompositePresentationEvent<string>
    {
    }
}
