/*
 * Loads the signed-in user's profile into the form and sends edits back. The constructor starts
 * the load at once, using the Email and Token saved in the application properties, and fills the
 * name fields and the gender picker from the reply. The picker's chosen item is kept in
 * genderValue, which the update handler sends together with the email and both names. Both network
 * paths check connectivity first, show a loading popup, run the blocking business-layer call with
 * Task.Run, and then pop every popup.
 */
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEUserProfile : ContentPage
    {
        /// <summary>
        /// Stays empty until the picker's selection changes, and that includes GetUserProfile
        /// setting SelectedIndex to 0 or 1.
        /// </summary>
        string genderValue = string.Empty;
        public MEUserProfile()
        {
            InitializeComponent();
            // GetUserProfile is async void, so the constructor does not wait for it and the page
            // appears before the fields are filled.
            GetUserProfile();
            TapGestureRecognizer pickerTapGesture = new TapGestureRecognizer();
            // Tapping the image next to the picker gives the picker focus, which opens its list.
            pickerTapGesture.Tapped += imgPicker_Tapped;
            imgGenderPicker.GestureRecognizers.Add(pickerTapGesture);
        }
       
        void imgPicker_Tapped(object sender, EventArgs e)
        {
            pickerGender.Focus();
        }

        async void btnUpdate_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var token = Application.Current.Properties["Token"];

                    // The update is refused only when both names are empty, so one name is enough
                    // to send it, while a gender choice alone is not.
                    if (string.IsNullOrEmpty(etFirstName.Text) && string.IsNullOrEmpty(etLastName.Text))
                    {
                        await DisplayAlert("", "Please enter any field to update", "ok");

                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                         // Task.Run moves the synchronous call off the UI thread so the loading
                         // popup can show.
                         var result = await Task.Run(() => BusinessAccessLayer.UserProfileBAL.UpdateUserProfilePostMethod(etEMail.Text, etFirstName.Text, etLastName.Text, genderValue));

                        // A non-empty reply without "successfully" is read as a UserProfile and
                        // its Message is shown. Any other reply is shown as it is, so "\"Updated
                        // successfully\"" appears with each quote mark turned into a space.
                        if (!string.IsNullOrEmpty(result) && !result.Contains("successfully"))
                        {
                            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.UserProfile>(result);
                            if (data != null)
                            {
                                await DisplayAlert("", data.Message.Replace('"', ' '), "OK");
                            }
                        }
                        else
                        {
                            // A null result reaches this line and throws, which the outer catch
                            // reports.
                            await DisplayAlert("", result.Replace('"', ' '), "OK");
                        }

                        // Reached only on the normal path; if an exception is thrown, the catch
                        // block removes the popup instead.
                        await PopupNavigation.PopAllAsync();
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception)
            {
                // A second try keeps a failing pop from stopping the error alert below.
                try
                {
                    //https://github.com/rotorgames/Rg.Plugins.Popup/issues/121
                    await PopupNavigation.PopAllAsync();
                }
                catch (Exception)
                {
                }
                await DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "OK");
            }
        }

        async void btnChangePassword_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MEUserChangePassword());
        }
        async void GetUserProfile()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The Properties indexer throws if a key is missing, and the catch below
                    // handles it.
                    string email = Application.Current.Properties["Email"] as string;
                    string token = Application.Current.Properties["Token"] as string;
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                    var result = await Task.Run(() => BusinessAccessLayer.UserProfileBAL.GetUserProfile(token, email));
                    if (!string.IsNullOrEmpty(result))
                    {
                        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.UserProfile>(result);
                        if (data != null)
                        {
                            etEMail.Text = email;
                            etFirstName.Text = data.FirstName ?? string.Empty;
                            etLastName.Text = data.LastName ?? string.Empty;
                            if (string.IsNullOrEmpty(data.Gender))
                            {
                                // Swapping an empty gender for the placeholder text lets Trim run
                                // without a null and sends the value to the final else.
                                data.Gender = "Please Select Gender";
                            }
                            if (data.Gender.Trim() == "Male")
                            {
                                // Index 0 means Male and index 1 means Female, so this depends on
                                // the order of the picker's items.
                                pickerGender.SelectedIndex = 0;
                            }
                            else if (data.Gender.Trim() == "Female")
                            {
                                pickerGender.SelectedIndex = 1;
                            }
                            else
                            {
                                pickerGender.Title = "Please Select Gender";
                            }
                        }
                    }
                    await PopupNavigation.PopAllAsync();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception)
            {
                // Load failures are not shown to the user; only the popup is closed.
                await PopupNavigation.PopAllAsync();
            }
        }
        void pickerGender_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Copies the text of the chosen item so the next update sends it.
            genderValue = pickerGender.Items[pickerGender.SelectedIndex];
        }


    }
}
