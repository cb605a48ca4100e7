namespace TalteLio.Infrastructure
{
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Carries an error the user can put right; the shell shows it as a notification.
    /// </summary>
    public class UserExceptionEvent : CompositePresentationEvent<TalteLio.Domain.Model.UserException>
    {
    }
}
