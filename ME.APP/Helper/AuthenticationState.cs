using Xamarin.Auth;

namespace ME.APP.Helper
{
    /// <summary>The authenticator of the sign-in in progress.</summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
