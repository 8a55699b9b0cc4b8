/*
 * Runs a profile editing screen whose view binds email, mobile number, first and last name and a
 * gender picker index into a fixed two-item list. UpdateCommand runs ProcessUpdateProfile, which
 * validates through CanUpdateProfile. When the device is online it sends the fields and the token
 * stored in Application.Current.Properties to the profile service on a background thread, and
 * opens the home instructions page on a non-empty reply. ChangePasswordCommand only navigates to
 * the change-password page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ME.BusinessAccessLayer;
using Plugin.Connectivity;
using Xamarin.Forms;
using ME.APP;
using ME.APP.Helper;
using Rg.Plugins.Popup.Extensions;

namespace ME.APP.ViewModels
{
    public class UserProfileViewModel : INotifyPropertyChanged
    {
        string email = string.Empty;
        string mobileNumber = string.Empty;
        string firstName = string.Empty;
        string lastName = string.Empty;
        string message = string.Empty;
        string errorMessage = string.Empty;
        string profileGender = string.Empty;
        int genderSelectedIndex = 0;
        /// <summary>
        /// These are the picker items, and GenderSelectedIndex indexes this list, so 0 maps to
        /// "Male" and 1 maps to "Female".
        /// </summary>
        List<string> gender = new List<string> { "Male", "Female" };
        bool isBusy = false;

        public event PropertyChangedEventHandler PropertyChanged;
        public Command UpdateCommand { get; }
        public Command ChangePasswordCommand { get; }

        public UserProfileViewModel()
        {
            // Both canExecute delegates return false while IsBusy is true.
            UpdateCommand = new Command(execute: async () => await ProcessUpdateProfile(), 
                                canExecute: () => { return !IsBusy; });

            ChangePasswordCommand = new Command(execute: async () => await ProcessChangePassword(),
                                canExecute: () => { return !IsBusy; });
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public string Email
        {
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
            get
            {
                return email;
            }
        }


        public string MobileNumber
        {
            set
            {
                mobileNumber = value;
                OnPropertyChanged("MobileNumber");
            }
            get
            {
                return mobileNumber;
            }
        }

       
        public List<string> Gender
        {
            get
            {
                return gender;
            }
        }

        public int GenderSelectedIndex
        {
            set
            {
                // PropertyChanged is raised only on an actual change, so a picker writing back the
                // same index triggers no notification.
                if(genderSelectedIndex != value)
                {
                    genderSelectedIndex = value;
                    OnPropertyChanged("GenderSelectedIndex");
                }
            }
            get
            {
                return genderSelectedIndex;
            }
        }


        public string FirstName
        {
            set
            {
                firstName = value;
                OnPropertyChanged("FirstName");
            }
            get
            {
                return firstName;
            }
        }

        public string LastName
        {
            set
            {
                lastName = value;
                OnPropertyChanged("LastName");
            }
            get
            {
                return lastName;
            }
        }
        
        public bool IsBusy
        {
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
                // Refreshes UpdateCommand's enabled state so that repeated taps are ignored during
                // an update.
                UpdateCommand.ChangeCanExecute();
            }
            get
            {
                return isBusy;
            }
        }

        public string Message
        {
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
            get
            {
                return message;
            }
        }

        /// <summary>
        /// Pushes the change-password page onto the current navigation stack without a connectivity
        /// or IsBusy check.
        /// </summary>
        private async Task ProcessChangePassword()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new MEUserChangePassword());
        }

        /// <summary>
        /// IsBusy is raised before validation so UpdateCommand is disabled at once, and each branch
        /// below sets it back to false.
        /// </summary>
        private async Task ProcessUpdateProfile()
        {
            IsBusy = true;
            if (CanUpdateProfile())
            {
                try
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        IsBusy = true;

                        // Reads the token saved at signup. The dictionary indexer throws when the
                        // key is absent, which lands in the catch below, and the as cast yields
                        // null when the stored value is not a string.
                        string Token = Application.Current.Properties["Token"] as string;
                        // Gender[GenderSelectedIndex] turns the picker index into the text that is
                        // sent; for example, index 1 sends "Female".
                        string result = await Task.Run(() =>
                        UserProfileBAL.UpdateUserProfile(Email, MobileNumber, FirstName, LastName, Gender[GenderSelectedIndex], Token));


                        // Any non-empty reply is treated as success, and its content is not
                        // inspected.
                        if (!string.IsNullOrEmpty(result))
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new MEHome_InstructionsPage());
                            IsBusy = false;
                        }
                        else
                        {
                            IsBusy = false;
                            Message = "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection";
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        await Application.Current.MainPage.DisplayAlert("", "Please check your internet connection", "OK");
                    }
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    Message = "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection";
                }
            }
            else
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(string.Empty, errorMessage, "OK");
            }
        }


        /// <summary>
        /// Requires an email and at least one of first or last name; for example, an email with
        /// only LastName set passes. Mobile number and gender are not checked.
        /// </summary>
        private bool CanUpdateProfile()
        {
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(email))
            {
                errorMessage = "Please enter EmailID";
            }
            else if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                errorMessage += "Please enter any field to update";
            }

            return errorMessage == "";
        }
    }
}
