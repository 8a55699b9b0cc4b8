/*
 * Login page for email, Google and BtnFacebookLogin_Clicked sign-in. The constructor hooks the
 * keyboard events, loads any account stored for GlobalConstants.AppName and binds a
 * LoginViewModel. It also attaches tap handlers to the forgot-password, Google and Facebook
 * labels. Social sign-in runs through a Xamarin.Auth OAuth2Authenticator that uses the native UI.
 * On completion the page reads the user-info JSON and posts the email to
 * UserProfileBAL.SocialLoginPostMethod. It then branches on phrases found in the reply and calls
 * LoginHelper.GetLoginDetails. An MELoadingPage popup is pushed before the server call, and the
 * popup stack is cleared on the success, failure and exception paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Auth.Presenters;
using Xamarin.Auth;
using Newtonsoft.Json;
using ME.APP.Interface;
using System.Text.RegularExpressions;
using ME.APP.ViewModels;
using ME.APP.Helper;
using ME.APP.Model;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using ME.BusinessAccessLayer;

namespace ME.APP
{
    public partial class MainPage : ContentPage
    {
        Account account;
        AccountStore store;
        Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
        private LoginViewModel loginViewModel;
        public MainPage()
        {
            InitializeComponent();
            try
            {
                // DependencyService.Get returns null when no IKeyboardHelper is registered, so the
                // subscription throws. The empty catch lets the page build without keyboard
                // handling.
                var service = DependencyService.Get<IKeyboardHelper>();
                service.KeyboardIsHidden += KeyboardService_KeyboardIsHidden;
                service.KeyboardIsShown += KeyboardService_KeyboardIsShown;
            }
            catch (System.Exception)
            {

            }
            this.store = AccountStore.Create();
            // Holds the first account stored for this app, or null. OnAuthCompleted deletes it
            // before saving the newly authenticated account.
            this.account = this.store.FindAccountsForService(GlobalConstants.AppName).FirstOrDefault();
            NavigationPage.SetHasNavigationBar(this, false);
            loginViewModel = new LoginViewModel();
            BindingContext = loginViewModel;
            if (GlobalConstants.Variable_Password_Change)
            {
                // DisplayMessage is async void, so the constructor continues without waiting for
                // the alert.
                DisplayMessage();
            }
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnForgetClicked;
            btnForgotPassword.GestureRecognizers.Add(tapGestureRecognizer);

            var tapGestureRecognizerGoogle = new TapGestureRecognizer();
            tapGestureRecognizerGoogle.Tapped += ButtonGoogle_Clicked;
            lblGoogle.GestureRecognizers.Add(tapGestureRecognizerGoogle);

            var tapGestureRecognizerFacebook = new TapGestureRecognizer();
            tapGestureRecognizerFacebook.Tapped += BtnFacebookLogin_Clicked;
            lblFacebook.GestureRecognizers.Add(tapGestureRecognizerFacebook);
        }

        private void BtnFacebookLogin_Clicked(object sender, EventArgs e)
        {
            var authenticator = new OAuth2Authenticator(
                clientId: fbConst.AndroidClientId,
                clientSecret: fbConst.AndroidClientSecret,
                scope: fbConst.Scope,
                authorizeUrl: new Uri(fbConst.AuthorizeUrl),
                redirectUrl: new Uri(fbConst.AndroidRedirectUrl),
                accessTokenUrl: new Uri(fbConst.AccessTokenUrl),
                getUsernameAsync: null,
                isUsingNativeUI: true);
            authenticator.AllowCancel = true;
            authenticator.Completed += OnFacebookAuthCompleted;
            authenticator.Error += OnAuthError;
            // The authenticator is published in AuthenticationState.Authenticator before the
            // presenter starts the login.
            AuthenticationState.Authenticator = authenticator;
            new OAuthLoginPresenter().Login(authenticator);
        }
        async void OnFacebookAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                User user = null;
                // A cancelled or failed sign-in does nothing here; no alert is shown.
                if (e.IsAuthenticated)
                {

                    var request = new OAuth2Request("GET", new Uri(fbConst.UserInfoUrl), null, e.Account);
                    var response = await request.GetResponseAsync();
                    if (response != null)
                    {

                        user = JsonConvert.DeserializeObject<User>(await response.GetResponseTextAsync());
                    }

                    // When the serialized account carries an access token, a second GET is sent to
                    // fbConst.AndroidDel with the same account. Its body is read and discarded.
                    var serializedAccount = request.Account.Serialize();
                    if (serializedAccount.Contains("access_token="))
                    {
                        var revokeRequest = new OAuth2Request("GET", new Uri(fbConst.AndroidDel), null, e.Account);
                        var revokeResponse = await revokeRequest.GetResponseAsync();
                        if (revokeResponse != null)
                        {
                            await revokeResponse.GetResponseTextAsync();
                        }
                    }
                    // Login continues only with a non-empty email; a missing user or email gets a
                    // retry alert.
                    if (user != null && !string.IsNullOrEmpty(user.Email))
                    {
                        await LoginWithSocialAccount(user);
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", ex.Message, "Ok");
                // Clears the loading popup if the failure happened after it was pushed.
                if (PopupNavigation.PopupStack.Any())
                    await PopupNavigation.PopAllAsync(true);
            }
        }
        /// <summary>
        /// "User already exists" and "User Profile Created Successfully" both close the popups and
        /// log in with the email and the fixed password string. "Please enter valid details" closes
        /// them and shows an alert. Any other non-empty reply reaches only the final cleanup.
        /// </summary>
        async Task LoginWithSocialAccount(User user)
        {
            await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage(), true);
            var json = await UserProfileBAL.SocialLoginPostMethod(user.Email);
            if (!string.IsNullOrEmpty(json))
            {
                if (json.Contains("User already exists"))
                {
                    await PopupNavigation.PopAllAsync(true);
                    LoginHelper.GetLoginDetails(user.Email, "SOCIAL_LOGIN_PASSWORD_PLACEHOLDER");
                }
                else if (json.Contains("User Profile Created Successfully"))
                {
                    await PopupNavigation.PopAllAsync(true);
                    LoginHelper.GetLoginDetails(user.Email, "SOCIAL_LOGIN_PASSWORD_PLACEHOLDER");
                }
                else if (json.Contains("Please enter valid details"))
                {
                    await PopupNavigation.PopAllAsync(true);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                }
                // IsBusy here is the page's own Page property, not the view model's.
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                await PopupNavigation.PopAllAsync(true);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
            }
            // Final guard that removes a popup still open, such as the loading page when the reply
            // matched none of the three phrases.
            if (PopupNavigation.PopupStack.Any())
                await PopupNavigation.PopAllAsync(true);
        }

        private void KeyboardService_KeyboardIsShown(object sender, EventArgs e)
        {
            try
            {
                // The keyboard-hidden handler reverses this, so extra is visible only while the
                // keyboard is shown.
                extra.IsVisible = true;
                scrollayout.IsEnabled = true;
            }
            catch (Exception)
            {

            }
        }

        private void KeyboardService_KeyboardIsHidden(object sender, EventArgs e)
        {
            try
            {
                // The scroll to y = 40 is not awaited, so it animates while extra is being hidden.
                scrollayout.ScrollToAsync(0, 40, true);
                extra.IsVisible = false;
            }
            catch (Exception)
            {

            }
        }

        private void emailEntry_Completed(object sender, EventArgs e)
        {
            // Pressing completion on the email entry moves focus to the forgot-password control.
            btnForgotPassword.Focus();

        }
        private async void DisplayMessage()
        {
            // The flag is checked again and cleared only after the alert is dismissed, so the
            // message appears once per change.
            if (GlobalConstants.Variable_Password_Change)
            {
                await DisplayAlert(string.Empty, "Your new password sent to your Email ID", "OK");
                GlobalConstants.Variable_Password_Change = false;
            }
        }
        async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SignUpPage());
        }

        async void OnForgetClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ForgotPasswordPage());
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page cannot be left that
            // way.
            return true;
        }
        protected void ButtonGoogle_Clicked(object sender, EventArgs e)
        {
            this.Google();
        }
        void Google()
        {
            string clientId = null, redirectUri = null;

            // Only iOS and Android are handled. On any other platform redirectUri stays null and
            // the Uri constructor below throws.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    clientId = GlobalConstants.iOSClientId;
                    redirectUri = GlobalConstants.iOSRedirectUrl;
                    break;

                case Device.Android:
                    clientId = GlobalConstants.AndroidClientId;
                    redirectUri = GlobalConstants.AndroidRedirectUrl;
                    break;
            }

            // The client secret and username callback are null, and the last argument selects the
            // native login UI.
            var authenticator = new OAuth2Authenticator(
                clientId,
                null,
                GlobalConstants.Scope,
                new Uri(GlobalConstants.AuthorizeUrl),
                new Uri(redirectUri),
                new Uri(GlobalConstants.AccessTokenUrl),
                null,
                true);

            authenticator.AllowCancel = true;


            authenticator.Completed += OnAuthCompleted;
            authenticator.Error += OnAuthError;

            AuthenticationState.Authenticator = authenticator;
            new OAuthLoginPresenter().Login(authenticator);
        }
        async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {

            // Both handlers are detached first so this authenticator cannot raise further events
            // into the page.
            var authenticator = sender as OAuth2Authenticator;
            try
            {
                if (authenticator != null)
                {
                    authenticator.Completed -= OnAuthCompleted;
                    authenticator.Error -= OnAuthError;
                }
                User user = null;
                if (e.IsAuthenticated)
                {
                    var request = new OAuth2Request("GET", new Uri(GlobalConstants.UserInfoUrl), null, e.Account);
                    var response = await request.GetResponseAsync();
                    if (response != null)
                    {

                        user = JsonConvert.DeserializeObject<User>(await response.GetResponseTextAsync());
                    }
                    // The previously stored account is removed before the server call. The new one
                    // is saved only if the whole sequence finishes without an exception.
                    if (this.account != null)
                    {
                        store.Delete(account, GlobalConstants.AppName);
                    }
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage(), true);
                    // The reply branches below mirror LoginWithSocialAccount, except that the
                    // "Please enter valid details" case shows that same text as its alert.
                    var json = await UserProfileBAL.SocialLoginPostMethod(user.Email);
                    if (!string.IsNullOrEmpty(json))
                    {
                        if (json.Contains("User already exists"))
                        {
                            await PopupNavigation.PopAllAsync(true);
                            LoginHelper.GetLoginDetails(user.Email, "SOCIAL_LOGIN_PASSWORD_PLACEHOLDER");
                        }
                        else if (json.Contains("User Profile Created Successfully"))
                        {
                            await PopupNavigation.PopAllAsync(true);
                            LoginHelper.GetLoginDetails(user.Email, "SOCIAL_LOGIN_PASSWORD_PLACEHOLDER");
                        }
                        else if (json.Contains("Please enter valid details"))
                        {
                            await PopupNavigation.PopAllAsync(true);
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please enter valid details", "Ok");
                        }
                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                        await PopupNavigation.PopAllAsync(true);
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                    }
                    if (PopupNavigation.PopupStack.Any())
                        await PopupNavigation.PopAllAsync(true);
                    // The assignment updates the account field to e.Account and persists it under
                    // AppName, so the next MainPage constructor finds it.
                    await store.SaveAsync(account = e.Account, GlobalConstants.AppName);

                }
            }

            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", ex.Message, "Ok");
                if (PopupNavigation.PopupStack.Any())
                    await PopupNavigation.PopAllAsync(true);
            }
        }
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            // On an error both Google handlers are detached and nothing is shown to the user.
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
        }
    }
}
