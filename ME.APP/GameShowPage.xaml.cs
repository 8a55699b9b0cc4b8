/*
 * Loads the signed-in user's game show profile when the page is built, then either prepares an
 * empty registration form or fills the form with the stored profile and relabels the submit button
 * "Update". GameShowId starts empty and is set from the server reply before the view model is
 * created, so the view model receives either an empty id or the existing profile id. Tap gestures
 * on two images open their pickers. Text-change handlers cap the mobile and pincode entries and
 * move focus once they reach full length.
 */
using ME.APP.Helper;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;
using ME.APP.Model;
using Newtonsoft.Json;
using ME.BusinessAccessLayer;
namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameShowPage : ContentPage
    {
        private ViewModels.GameShowRegisterUpdateViewModel gameShowRegisterUpdateViewModel;
        public GameShowPage()
        {
            InitializeComponent();
            GetUserGameProfile();
            TapGestureRecognizer tapgenderpick = new TapGestureRecognizer();
            tapgenderpick.Tapped += imgGenderpick_Tapped;
            imgGenderPick.GestureRecognizers.Add(tapgenderpick);
            TapGestureRecognizer tapgradepick = new TapGestureRecognizer();
            tapgradepick.Tapped += imgGradepick_Tapped;
            imgGradePick.GestureRecognizers.Add(tapgradepick);
            etMobile.TextChanged += EtMobile_TextChanged;
            etPincode.TextChanged += EtPincode_TextChanged;
        }
        string GameShowId = string.Empty;
        void imgGradepick_Tapped(object sender, EventArgs e)
        {
            pickGrade.Focus();
        }

        void imgGenderpick_Tapped(object sender, EventArgs e)
        {
            pickGender.Focus();
        }

        /// <summary>
        /// Pincode is capped at six characters; reaching six moves focus to the submit button. Any
        /// exception here, including one from a null text value, is swallowed.
        /// </summary>
        private void EtPincode_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length == 6)
                {
                    btnSubmit.Focus();
                }
                else if (e.NewTextValue.Length > 6)
                {
                    // "1234567" becomes "123456"; setting Text raises this handler again with six
                    // characters.
                    etPincode.Text = e.NewTextValue.Remove(6);
                    btnSubmit.Focus();
                }
            }
            catch (Exception)
            {
            }
        }

        private void EtMobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus jumps to the gender picker only while the button still reads "submit", meaning
            // a new registration.
            if (e.NewTextValue.Length == 10 && btnSubmit.Text.ToLower() == "submit")
            {
                pickGender.Focus();
            }
            else if (e.NewTextValue.Length > 10)
            {
                // "12345678901" becomes "1234567890"; setting Text raises this handler again with
                // ten characters, which then applies the focus rule above.
                etMobile.Text = e.NewTextValue.Remove(10);
            }
        }
        public async void GetUserGameProfile()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    string email = string.Empty;
                    // The email comes from the app's persisted properties; if the key is missing
                    // or the value is not a string, email stays empty.
                    if (Application.Current.Properties.ContainsKey("Email"))
                    {
                        try
                        {
                            email = Application.Current.Properties["Email"] as string;
                        }
                        catch(Exception)
                        { }
                    }
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage(), true);
                    // The lookup runs on a background thread with an empty first argument, so it
                    // is matched on the email alone.
                    string response = await Task.Run(() => UserProfileBAL.GetUserGameShowProfile("",email));
                    // Popup is removed before the response is inspected, so every branch below
                    // runs without it. If the call throws, the outer catch removes it.
                    await PopupNavigation.PopAllAsync(true);
                    // A null or empty reply shows no alert and sets no binding context.
                    if (!string.IsNullOrEmpty(response))
                    {
                        // Replies are classified by substring, and "Record not found" is checked
                        // first.
                        if (response.Contains("Record not found"))
                        { 
                            gameShowRegisterUpdateViewModel = new ViewModels.GameShowRegisterUpdateViewModel(GameShowId);
                            BindingContext = gameShowRegisterUpdateViewModel;
                            etEmail.Text = email;
                            pickGender.Title = "Select Gender";
                            pickGrade.Title = "Select Grade";
                        }
                        else if (response.Contains("GameShowProfileID"))
                        {

                            GameUserProfile responseData = JsonConvert.DeserializeObject<GameUserProfile>(response);
                            // GameShowId must be set before the view model is built, because the
                            // view model takes the id at construction.
                            GameShowId = responseData.GameShowProfileID.ToString();
                            // The button is relabelled before the fields are filled, so the
                            // ten-digit phone number set below does not move focus to the gender
                            // picker.
                            btnSubmit.Text = "Update";
                            gameShowRegisterUpdateViewModel = new ViewModels.GameShowRegisterUpdateViewModel(GameShowId);
                            BindingContext = gameShowRegisterUpdateViewModel;
                            SetServerDataToFrontEnd(responseData);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                        }

                    }
                }
                else
                {
                    // When offline, an empty view model is still bound so the form can be used.
                    gameShowRegisterUpdateViewModel = new ViewModels.GameShowRegisterUpdateViewModel(GameShowId);
                    BindingContext = gameShowRegisterUpdateViewModel;
                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception)
            {
                await PopupNavigation.PopAllAsync(true);
                await Application.Current.MainPage.DisplayAlert("", "Please try again", "OK");
            }

        }
        private async void SetServerDataToFrontEnd(GameUserProfile receivedData)
        {
            try
            {
                etFirstName.Text = receivedData.FirstName;
                etLastName.Text = receivedData.LastName;
                etEmail.Text = receivedData.Email;
                etMobile.Text = receivedData.PhoneNumber.ToString();
                // The boolean Gender maps to the picker item, with true becoming "Male" and false
                // becoming "Female".
                pickGender.SelectedItem = receivedData.Gender?"Male":"Female";
                pickGrade.SelectedItem= receivedData.Grade;
                etAddress.Text = receivedData.AddressLineOne;
                etCity.Text = receivedData.City;
                etCountry.Text = receivedData.Country;
                etPincode.Text = receivedData.Pincode;
            }
            catch (Exception)
            {
                // If an assignment throws, the fields already set stay filled and only an alert is
                // shown.
                await Application.Current.MainPage.DisplayAlert("", "Please try again", "OK");
            }
        }
    }
}
