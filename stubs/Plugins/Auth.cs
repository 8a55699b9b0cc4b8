// Stand-in for Xamarin.Auth and the Google and Facebook sign-in services behind it, which are not
// rebuilt here. OAuthLoginPresenter.Login hands the authenticator to the host (PlatformLogin), whose
// sign-in screen either signs in with a typed e-mail (an account of that e-mail with a new access
// token) or cancels. A request made with the account answers that person's profile as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class OAuth2Authenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            AuthorizeUrl = authorizeUrl;
        }

        public Uri AuthorizeUrl { get; }

        public bool AllowCancel { get; set; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

#pragma warning disable CS0067 // the stand-in's sign-in never fails
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
#pragma warning restore CS0067

        /// <summary>The person signed in with this e-mail: completes with an account and a new access token.</summary>
        public void SignIn(string email)
        {
            var account = new Account(email);
            account.Properties["access_token"] = Guid.NewGuid().ToString("N");
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        /// <summary>The person closed the sign-in screen: completes unauthenticated.</summary>
        public void Cancel() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;

        public bool IsAuthenticated => Account != null;

        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
    }

    public class Account
    {
        public Account(string username) => Username = username;

        public string Username { get; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string Serialize() =>
            string.Join("&", new[] { "__username__=" + Uri.EscapeDataString(Username) }
                .Concat(Properties.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))));
    }

    /// <summary>The device's account store, kept in memory.</summary>
    public class AccountStore
    {
        readonly List<(Account Account, string Service)> accounts = new List<(Account, string)>();

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId) =>
            accounts.Where(a => a.Service == serviceId).Select(a => a.Account).ToList();

        public void Delete(Account account, string serviceId) => accounts.Remove((account, serviceId));

        public Task SaveAsync(Account account, string serviceId)
        {
            accounts.RemoveAll(a => a.Service == serviceId && a.Account.Username == account.Username);
            accounts.Add((account, serviceId));
            return Task.CompletedTask;
        }
    }

    public class OAuth2Request
    {
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account) => Account = account;

        public Account Account { get; }

        /// <summary>The signed-in person's profile.</summary>
        public Task<Response> GetResponseAsync() =>
            Task.FromResult(new Response("{\"email\":\"" + Account.Username.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}"));
    }

    public class Response
    {
        readonly string text;

        public Response(string text) => this.text = text;

        public Task<string> GetResponseTextAsync() => Task.FromResult(text);
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>Set by the host: shows its sign-in screen for the authenticator.</summary>
        public static Action<OAuth2Authenticator> PlatformLogin { get; set; }

        public void Login(OAuth2Authenticator authenticator) => PlatformLogin?.Invoke(authenticator);
    }
}
