/*
 * Backs the forgot-password screen. The bound Email feeds ForgotPasswordCommand, which validates
 * the address, checks the connection, and calls the business layer on a worker thread behind the
 * loading popup. On success it sets GlobalConstants.Variable_Password_Change and opens the login
 * page; otherwise it alerts the service's message or a fallback.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ME.APP.Helper;
using ME.APP.Model;
using ME.BusinessAccessLayer;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ME.APP.ViewModels
{
    /// <summary>
    /// View model for the forgot-password screen. The service sets a new password and mails it; the
    /// login screen then tells that it was sent.
    /// </summary>
    class ForgotPasswordViewModel : INotifyPropertyChanged
    {
        Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");

        string email = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        public Command ForgotPasswordCommand { get; }

        public ForgotPasswordViewModel()
        {
            ForgotPasswordCommand = new Command(async () => await ProcessForgotPassword());
        }

        public string Email
        {
            set
            {
                email = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Email"));
            }
            get
            {
                return email;
            }
        }

        private async Task ProcessForgotPassword()
        {
            // The checks run in order and only the first failing one is alerted; the service is
            // called only when all of them pass.
            if (string.IsNullOrEmpty(email))
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, "Please enter Email Address", "OK");
            }
            else if (!regex.Match(email).Success)
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, "Please enter valid Email address", "OK");
            }
            else if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, "Please check your internet connection", "OK");
            }
            else
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                    // The blocking call runs on a worker thread so that the UI and the popup stay
                    // responsive.
                    string result = await Task.Run(() => AuthenticationBAL.ForgotPassword(Email));
                    await PopupNavigation.PopAllAsync();
                    // Success is judged only by the word "successfully" in the raw reply, and any
                    // other reply counts as a refusal.
                    if (!string.IsNullOrEmpty(result) && result.Contains("successfully"))
                    {
                        GlobalConstants.Variable_Password_Change = true;
                        await Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    }
                    else
                    {
                        // The service's refusal carries its reason in Message.
                        string message = JsonConvert.DeserializeObject<UserProfile>(result ?? "{}")?.Message;
                        // A null reply was turned into "{}" above, so it reaches the fallback
                        // text, while a reply that is not JSON throws and ends in the catch.
                        await Application.Current.MainPage.DisplayAlert(string.Empty, message ?? "Please try again", "OK");
                    }
                }
                catch (Exception)
                {
                    // Closes the loading popup before the alert, so the alert is not covered.
                    await PopupNavigation.PopAllAsync();
                    await Application.Current.MainPage.DisplayAlert(string.Empty, "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "OK");
                }
            }
        }
    }
}
