/*
 * Signs a user in with e-mail and password. It checks the connection, shows the loading popup
 * while the business layer fetches a token on a worker thread, then closes the popup and either
 * alerts the service's error or records the session and opens the home screen as a modal
 * navigation page. The session goes into two places: static fields in GlobalConstants for the
 * running app, and Application properties under keys that LogoutViewModel later removes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ME.APP.Model;
using ME.BusinessAccessLayer;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ME.APP.Helper
{
    public static class LoginHelper
    {
        /// <summary>
        /// Gets a token for the e-mail and password. On success it stores the session, as a sign-up
        /// does, and opens the home screen; otherwise it shows the service's error.
        /// </summary>
        public static async void GetLoginDetails(string email, string password)
        {
            // The method is async void, so a caller cannot await it or see its failures; every
            // exception inside this try, a failed deserialize included, ends as the alert in the
            // catch.
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await Application.Current.MainPage.DisplayAlert(string.Empty, "Please check your internet connection", "OK");
                    return;
                }
                await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                string jsonResult = await Task.Run(() => AuthenticationBAL.GetToken(email, password));
                // Closes the loading popup before any alert or navigation below, and skips the pop
                // when the stack is already empty.
                if (PopupNavigation.PopupStack.Any())
                    await PopupNavigation.PopAllAsync();
                if (string.IsNullOrEmpty(jsonResult))
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                    return;
                }
                LoginJsonResultModel result = JsonConvert.DeserializeObject<LoginJsonResultModel>(jsonResult);
                // Either error field marks a failure, but only error_description is shown, so a
                // reply that sets only error gives an alert with no text.
                if (!string.IsNullOrEmpty(result.error) || !string.IsNullOrEmpty(result.error_description))
                {
                    await Application.Current.MainPage.DisplayAlert("", result.error_description, "Ok");
                    return;
                }
                GlobalConstants.Variable_Email = email;
                GlobalConstants.Variable_Token = result.access_token;
                Application.Current.Properties["Email"] = email;
                Application.Current.Properties["TokenExpiryDate"] = result.expireDate;
                Application.Current.Properties["Token"] = result.access_token;
                // Points is seeded with the string "0" only when the key is absent, so signing in
                // again keeps the stored value.
                if (!Application.Current.Properties.ContainsKey("Points"))
                {
                    Application.Current.Properties.Add("Points", "0");
                }
                await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
            }
            catch (Exception)
            {
                // The failure may come before or after the popup was pushed, hence the check
                // before popping.
                if (PopupNavigation.PopupStack.Any())
                    await PopupNavigation.PopAllAsync();
                await Application.Current.MainPage.DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Ok");
            }
        }
    }
}
