using System;
using TalteLio.Contracts;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace TalteLio.Services
{
    /// <summary>
    /// Gets an Azure AD token interactively through ADAL and returns it as an HTTP Authorization
    /// header value.
    /// </summary>
    public class NativeClientAuthenticator : IAuthenticator
    {
        // Configuration variables for the application. These are pulled in from the
        // Azure Active Directory.  The client id is the unique identifier for this application that has been registered
        // as such in the Azure Active Directory.  The reply to Url is the unique redirect for this application, again
        // provided by the Azure Active Directory custom application settings.
        private static readonly string authority = System.Configuration.ConfigurationManager.AppSettings["ida:Authority"];
        private static readonly string idaAudience = System.Configuration.ConfigurationManager.AppSettings["ida:Audience"];
        private const string clientId = "YOUR_CLIENT_ID";
        private const string redirectUri = "http://app.example/";

        /// <summary>
        /// Static, so it is shared by every instance. Only the first Authenticate call in the
        /// process forces a prompt.
        /// </summary>
        private static AuthenticationContext _authenticationContext = null;
        private AuthenticationResult _authenticationResult = null;

        /// <summary>
        /// Initializes the OAuth2 authentication context and active client (if not already) initialized.
        /// </summary>
        public string Authenticate()
        {
            string authHeader = null;
            // Performs ADAL client authentication.
            if (_authenticationContext == null) // first time only
            {
                // The authority setting is appended to the login host, so it must be a tenant name
                // or ID and not a full URL.
                _authenticationContext = new AuthenticationContext(string.Format("https://login.windows.net/{0}", authority));
                // PromptBehavior.Always makes the user sign in on the first call, even when a
                // cached token exists.
                _authenticationResult = _authenticationContext.AcquireToken(idaAudience, clientId, new Uri(redirectUri), PromptBehavior.Always);
            }
            else
            {
                // Later calls use Auto, which returns a cached or refreshed token and prompts only
                // when neither is available.
                _authenticationResult = _authenticationContext.AcquireToken(idaAudience, clientId, new Uri(redirectUri), PromptBehavior.Auto);
            }
            authHeader = _authenticationResult.CreateAuthorizationHeader();
            return authHeader;
        }

        /// <summary>
        /// Null until Authenticate has finished successfully once on this instance.
        /// </summary>
        public AuthenticationResult AuthenticationResult
        {
            get { return _authenticationResult; }
        }

    }
}
