/*
 * Backs the game show registration form. Ten bound string properties raise change notices through
 * Set; GameShowCommand validates them in CanSubmit, checks the connection, then sends them with
 * gameShowId on a worker thread behind the loading popup. After the first successful registration,
 * the profile is fetched by e-mail to learn its id, which this instance keeps for every later
 * submit.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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
    /// View model for the game show registration. An empty id registers a new profile; once the
    /// profile exists, its id makes every later submit an update.
    /// </summary>
    public class GameShowRegisterUpdateViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null or empty until a profile exists; it is set by the constructor or after the first
        /// successful registration.
        /// </summary>
        string gameShowId;
        string firstname, lastname, email, mobile, gender, grade, address, city, country, pincode;
        /// <summary>
        /// Filled by CanSubmit and alerted by ProcessGameShow when validation fails.
        /// </summary>
        string errorMessage = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        public Command GameShowCommand { get; }

        public GameShowRegisterUpdateViewModel(string gameShowId)
        {
            this.gameShowId = gameShowId;
            GameShowCommand = new Command(async () => await ProcessGameShow());
        }

        /// <summary>
        /// Raises the notice even when the value has not changed; CallerMemberName supplies the
        /// property's name, so setting Firstname raises "Firstname".
        /// </summary>
        void Set(ref string field, string value, [CallerMemberName] string name = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string Firstname { get => firstname; set => Set(ref firstname, value); }
        public string Lastname { get => lastname; set => Set(ref lastname, value); }
        public string Email { get => email; set => Set(ref email, value); }
        public string Mobile { get => mobile; set => Set(ref mobile, value); }
        public string Gender { get => gender; set => Set(ref gender, value); }
        public string Grade { get => grade; set => Set(ref grade, value); }
        public string Address { get => address; set => Set(ref address, value); }
        public string City { get => city; set => Set(ref city, value); }
        public string Country { get => country; set => Set(ref country, value); }
        public string Pincode { get => pincode; set => Set(ref pincode, value); }

        private async Task ProcessGameShow()
        {
            if (!CanSubmit())
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, errorMessage, "OK");
                return;
            }
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, "Please check your Internet Connectivity", "OK");
                return;
            }
            try
            {
                // bool.ToString sends "True" or "False", so any Gender other than exactly "Male"
                // goes as "False".
                await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                // The service keeps Gender as a flag: true for Male. No location is sent.
                string result = await Task.Run(() => UserProfileBAL.GameShowRegisterUpdate(gameShowId, Firstname, Lastname, Email, Mobile,
                    (Gender == "Male").ToString(), Grade, Address, City, Country, Pincode, string.Empty, string.Empty));
                // Success is judged only by the word "successfully" in the reply.
                if (!string.IsNullOrEmpty(result) && result.Contains("successfully"))
                {
                    // Only after a first registration: the profile is looked up by e-mail with an
                    // empty id, and its id is kept so that the next submit is an update.
                    if (string.IsNullOrEmpty(gameShowId))
                    {
                        string profile = await Task.Run(() => UserProfileBAL.GetUserGameShowProfile(string.Empty, Email));
                        gameShowId = JsonConvert.DeserializeObject<GameUserProfile>(profile).GameShowProfileID.ToString();
                    }
                    // The popup is closed only after the lookup, so it stays up during both calls.
                    await PopupNavigation.PopAllAsync();
                    // Trim removes the quotes around a JSON-encoded string reply, so "\"Saved
                    // successfully\"" is shown as Saved successfully.
                    await Application.Current.MainPage.DisplayAlert(string.Empty, result.Trim('"'), "OK");
                }
                else
                {
                    await PopupNavigation.PopAllAsync();
                    await Application.Current.MainPage.DisplayAlert(string.Empty, "Please try again", "OK");
                }
            }
            catch (Exception)
            {
                await PopupNavigation.PopAllAsync();
                await Application.Current.MainPage.DisplayAlert(string.Empty, "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "OK");
            }
        }

        /// <summary>Reports only the first missing or invalid field. An empty message means the form is valid.</summary>
        private bool CanSubmit()
        {
            // Cleared on each call, so a message from an earlier failed submit does not remain.
            errorMessage = string.Empty;
            // Text fields must hold more than whitespace, while Gender and Grade need only be
            // non-empty. Mobile must be exactly ten digits ("98765 43210" fails on the space) and
            // Pincode exactly six ("560001" passes).
            if (string.IsNullOrWhiteSpace(firstname))
                errorMessage = "Please enter First Name";
            else if (string.IsNullOrWhiteSpace(lastname))
                errorMessage = "Please enter Last Name";
            else if (mobile == null || !Regex.IsMatch(mobile, @"^[0-9]{10}$"))
                errorMessage = "Please enter valid 10 digit Mobile No";
            else if (string.IsNullOrEmpty(gender))
                errorMessage = "Please select Gender";
            else if (string.IsNullOrEmpty(grade))
                errorMessage = "Please select Grade";
            else if (string.IsNullOrWhiteSpace(address))
                errorMessage = "Please enter Address";
            else if (string.IsNullOrWhiteSpace(city))
                errorMessage = "Please enter City";
            else if (string.IsNullOrWhiteSpace(country))
                errorMessage = "Please enter Country";
            else if (pincode == null || !Regex.IsMatch(pincode, @"^[0-9]{6}$"))
                errorMessage = "Please enter valid 6 digit Pincode";
            // An empty message is the only sign that every check passed.
            return errorMessage == "";
        }
    }
}
