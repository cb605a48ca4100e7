using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace TalteLio.Contracts
{
    /// <summary>
    /// Signs the user in to the web API.
    /// </summary>
    public interface IAuthenticator
    {
        /// <summary>
        /// Signs in (again) and returns the HTTP Authorization header value.
        /// </summary>
        string Authenticate();

        /// <summary>
        /// The last sign-in; null before the first.
        /// </summary>
        AuthenticationResult AuthenticationResult { get; }
    }
}
