/*
 * Runs a signup form whose view binds email, mobile number, password and confirmation, with
 * SignupCommand calling ProcessSignUp. ProcessSignUp first checks the fields locally through
 * CanSignup. When the device is online it shows a loading popup, calls the sign-up service off the
 * UI thread and branches on phrases found in the reply. After a profile is created it fetches a
 * token with the same credentials, stores email and token in GlobalConstants and in
 * Application.Current.Properties, and opens the home instructions page. IsBusy is raised around
 * the flow so the command is disabled while it runs.
 */
using System;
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
    class SignupViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        Regex emailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
        /// <summary>
        /// The lookaheads require at least one uppercase letter, one lowercase letter, one digit
        /// and one of the listed symbols anywhere in the text, and .{6,} requires six or more
        /// characters; for example "Abc12#" passes, while "abc12#" fails for lack of an uppercase
        /// letter.
        /// </summary>
        Regex passwordRegex = new Regex("^(?=.*?[A-Z])(?=.*?[a-z])(?=.*?[0-9])(?=.*?[#?!@$%^&*-]).{6,}$");

        string email = string.Empty;
        string password = string.Empty;
        string confirmpassword = string.Empty;
        string mobileNumber = string.Empty;

        bool isBusy = false;
        string message = string.Empty;
        /// <summary>
        /// CanSignup fills this with the single reason the form is invalid, and ProcessSignUp shows
        /// it in an alert; empty means every check passed.
        /// </summary>
        string errorMessage = string.Empty;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public Command SignupCommand { get; }

        public SignupViewModel()
        {
            // canExecute reads IsBusy, so the button's enabled state follows IsBusy only when the
            // IsBusy setter calls ChangeCanExecute.
            SignupCommand = new Command(execute: async () => await ProcessSignUp(),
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

        public string Password
        {
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
            get
            {
                return password;
            }
        }

        public string ConfirmPassword
        {
            set
            {
                confirmpassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
            get
            {
                return confirmpassword;
            }
        }

        public bool IsBusy
        {
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
                // Re-evaluates canExecute so that further taps are ignored while a signup is in
                // progress.
                SignupCommand.ChangeCanExecute();
            }
            get
            {
                return isBusy;
            }
        }

        /// <summary>
        /// Carries text for outcomes not shown as alerts, such as the exception case, and also
        /// holds the token error description.
        /// </summary>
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
        /// IsBusy is raised before validation so the command is disabled at once, and the branches
        /// below set it back to false.
        /// </summary>
        private async Task ProcessSignUp()
        {
            IsBusy = true;
            if (CanSignup())
            {
                try
                {
                    // Offline devices get only an alert and no loading popup, which is why that
                    // branch pops no popups.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        IsBusy = true;
                        // The loading popup stays up until one of the PopAllAsync calls in the
                        // branches below.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());

                        // Task.Run moves the synchronous service call off the UI thread, so the
                        // loading popup stays responsive; the reply is a plain string that is
                        // matched by substring.
                        string result = await Task.Run(() => AuthenticationBAL.SignUpUser(Email, MobileNumber, Password));

                        if(!string.IsNullOrEmpty(result))
                        {
                            // The reply is classified by the phrases it contains, tested in this
                            // order; any other non-empty reply falls through to the generic
                            // "Please try again" alert.
                            if (result.Contains("User already exists")) 
                            {
                                await PopupNavigation.PopAllAsync();
                                await Application.Current.MainPage.DisplayAlert("", "User already registered with given email address", "Ok");
                            }
                            else if(result.Contains("User Profile Created Successfully"))
                            {
                                // A successful signup does not log the user in, so a token is
                                // requested at once with the same email and password.
                                string jsonResult = await Task.Run(() => AuthenticationBAL.GetToken(Email, Password));


                                if (!string.IsNullOrEmpty(jsonResult))
                                {
                                    // The token reply is JSON; an empty error together with an
                                    // empty error_description counts as success.
                                    LoginJsonResultModel tokenResult = JsonConvert.DeserializeObject<LoginJsonResultModel>(jsonResult);

                                    if (string.IsNullOrEmpty(tokenResult.error) && string.IsNullOrEmpty(tokenResult.error_description))
                                    {
                                        Message = "";
                                        GlobalConstants.Variable_Email = Email;
                                        GlobalConstants.Variable_Token = tokenResult.access_token;

                                        // Keeps email, expiry and token in the application's
                                        // property dictionary as well as in GlobalConstants, so
                                        // other code that reads Application.Current.Properties,
                                        // such as the profile update, can find the token.
                                        Application.Current.Properties["Email"] = Email;
                                        Application.Current.Properties["TokenExpiryDate"] = tokenResult.expireDate;
                                        Application.Current.Properties["Token"] = tokenResult.access_token;

                                        // Points is seeded with "0" only when it is absent, so an
                                        // existing value is kept, and Add never meets a duplicate
                                        // key.
                                        if (!Application.Current.Properties.ContainsKey("Points"))
                                        {
                                            Application.Current.Properties.Add("Points", "0");
                                        }

                                        // The loading popup is dismissed before the modal home
                                        // page is pushed, and the success alert is shown only
                                        // after that push.
                                        await PopupNavigation.PopAllAsync();
                                        await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));

                                        await Application.Current.MainPage.DisplayAlert("", "Registration completed Successfully", "Ok");
                                    }
                                    else
                                    {
                                        Message = tokenResult.error_description;
                                        await Application.Current.MainPage.DisplayAlert("", tokenResult.error_description, "Ok");
                                    }
                                    // Reached for both token outcomes; the PopAllAsync here closes
                                    // the loading popup in the error branch, which does not pop it
                                    // itself.
                                    IsBusy = false;
                                    await PopupNavigation.PopAllAsync();


                                }
                                else
                                {
                                    await PopupNavigation.PopAllAsync();
                                    await Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                                }
                            }
                            else if(result.Contains("Please enter valid details"))
                            {
                                await PopupNavigation.PopAllAsync();
                                await Application.Current.MainPage.DisplayAlert("", "Please enter valid details", "Ok");
                            }
                            else
                            {
                                await PopupNavigation.PopAllAsync();
                                await Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                            }

                            IsBusy = false;

                        }
                        else
                        {
                            IsBusy = false;
                            await PopupNavigation.PopAllAsync();
                            await Application.Current.MainPage.DisplayAlert("", "Please try again", "Ok");
                        }

                    }
                    else
                    {
                        IsBusy = false;
                        await Application.Current.MainPage.DisplayAlert(string.Empty, "Please check your internet connection", "OK");
                    }
                }

                catch (Exception ex)
                {
                    await PopupNavigation.PopAllAsync();
                    IsBusy = false;
                    Message = "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection";
                }
            }
            else
            {
                IsBusy = false;
                await  Application.Current.MainPage.DisplayAlert(string.Empty, errorMessage, "OK");
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, so errorMessage holds
        /// one reason; for example, an empty email with mismatched passwords reports only "Please
        /// enter Email Address". It returns true only when errorMessage stays empty.
        /// </summary>
        private bool CanSignup()
        {
            errorMessage = string.Empty;

            // Both matches are computed up front, but only the branch that is reached reads them.
            Match match_Email = emailRegex.Match(email);
            Match match_Password = passwordRegex.Match(password);

            if (string.IsNullOrEmpty(email))
            {
                errorMessage += "Please enter Email Address";
            }
            else if (!match_Email.Success)
            {
                errorMessage += "Please enter valid Email address";
            }
            else if (string.IsNullOrEmpty(password))
            {
                errorMessage += "Please enter Password";
            }
            else if (!match_Password.Success)
            {
                errorMessage += "Password must contain minimum 6 letters and atleast one [a-z][A-Z][0-9] and one special character";
            }
            else if (string.IsNullOrEmpty(confirmpassword))
            {
                errorMessage += "Please enter Confirm Password";
            }
            else if (password != confirmpassword)
            {
                errorMessage += "Password and Confirm password must be same";
            }
            
            return errorMessage == "";
        }
    }
}
