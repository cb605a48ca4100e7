// Stand-in for the Azure AD sign-in library (ADAL 2.x, Microsoft.IdentityModel.Clients.ActiveDirectory):
// only the members TalteLio calls. It signs in the account that runs the program, with no network.
using System;
using System.Text;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public enum PromptBehavior
    {
        Auto,
        Always
    }

    public class AuthenticationContext
    {
        private AuthenticationResult _cached;

        /// <summary>The authority (sign-in service address) is not contacted.</summary>
        public AuthenticationContext(string authority)
        {
        }

        /// <summary>
        /// Always signs in again; Auto hands back the earlier sign-in of this context when there is one.
        /// </summary>
        public AuthenticationResult AcquireToken(string resource, string clientId, Uri redirectUri, PromptBehavior promptBehavior)
        {
            if (promptBehavior == PromptBehavior.Always || _cached == null)
            {
                string account = Environment.UserDomainName + "\\" + Environment.UserName;
                string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(account + "|" + resource + "|" + clientId));
                _cached = new AuthenticationResult("Bearer", token, UserInfo.FromAccount(Environment.UserName));
            }
            return _cached;
        }
    }

    public class AuthenticationResult
    {
        private readonly string _accessTokenType;
        private readonly string _accessToken;

        public AuthenticationResult(string accessTokenType, string accessToken, UserInfo userInfo)
        {
            _accessTokenType = accessTokenType;
            _accessToken = accessToken;
            UserInfo = userInfo;
        }

        public UserInfo UserInfo { get; private set; }

        /// <summary>The value of an HTTP Authorization header, e.g. "Bearer abc".</summary>
        public string CreateAuthorizationHeader()
        {
            return _accessTokenType + " " + _accessToken;
        }
    }

    public class UserInfo
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }

        /// <summary>"john.smith" gives John / Smith; an account name without a dot is the given name alone.</summary>
        internal static UserInfo FromAccount(string accountName)
        {
            string[] parts = (accountName ?? "").Split(new[] { '.' }, 2);
            return new UserInfo { GivenName = Capitalize(parts[0]), FamilyName = parts.Length > 1 ? Capitalize(parts[1]) : "" };
        }

        private static string Capitalize(string s)
        {
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }
}
