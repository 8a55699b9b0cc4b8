/*
 * Lets a signed-in user change their password. The update button's handler first checks
 * connectivity, then calls CanProcess, which validates the three entry fields in order and leaves
 * the first failure in errorMessage. When validation passes, the handler reads the stored email
 * and token from the application properties, shows a loading popup, calls
 * AuthenticationBAL.ChangePassword on a background thread, and turns the reply text into a message
 * on messageLabel. Without a connection it opens the instructions page instead.
 */
using System;
using ME.APP.Helper;
using Rg.Plugins.Popup.Services;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ME.BusinessAccessLayer;
using System.Threading.Tasks;
using Plugin.Connectivity;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Rg.Plugins.Popup.Extensions;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEUserChangePassword : ContentPage
    {
        /// <summary>
        /// Written by CanProcess and read by the click handler when validation fails, so it only
        /// holds a current value right after CanProcess has run.
        /// </summary>
        string errorMessage = "";
        /// <summary>
        /// Each lookahead demands at least one uppercase letter, one lowercase letter, one digit
        /// and one of the listed symbols, and .{6,} demands six or more characters in total. For
        /// example, "Abc1!x" matches, while "abc1!x" fails because it has no capital.
        /// </summary>
        Regex passwordRegex = new Regex(@"^(?=.*?[A-Z])(?=.*?[a-z])(?=.*?[0-9])(?=.*?[#?!@$%^&*-]).{6,}$");
        public MEUserChangePassword()
        {
            InitializeComponent();
        }

        private async void btnUpdate_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (CanProcess())
                    {
                        // The as casts yield null when a stored value is not a string.
                        string Email = Application.Current.Properties["Email"] as string;
                        string Token = Application.Current.Properties["Token"] as string;
                        // The loading popup is pushed before the service call and removed by
                        // PopAllAsync on both the normal path and the catch path.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage(), true);
                        // The synchronous business-layer call runs through Task.Run so the UI
                        // thread stays responsive while it waits.
                        var reply = await Task.Run(() => AuthenticationBAL.ChangePassword(Email, etOldPassword.Text, etNewPassword.Text, etConfirmNewPassword.Text, Token));
                        // A null or empty reply is treated as success. Any other reply that
                        // matches neither phrase below asks the user to try again.
                        if (string.IsNullOrEmpty(reply))
                        {
                            await DisplayAlert("", "You have Changed your password", "OK");
                            messageLabel.Text = "You have Changed your password";
                            messageLabel.TextColor = Color.Black;
                        }
                        else if (reply.Contains("Password must have"))
                        {
                            messageLabel.Text = "Password must have minimum six and least 1 small, 1 capital, 1 number, and 1 special symbol";
                            messageLabel.TextColor = Color.Red;
                        }
                        else if (reply.Contains("Incorrect password"))
                        {
                            messageLabel.Text = "Old password is incorrect";
                            messageLabel.TextColor = Color.Red;
                        }
                        else
                        {
                            messageLabel.Text = "Please try again";
                            messageLabel.TextColor = Color.Red;
                        }
                        // Runs after every reply branch, so the popup closes whatever message was
                        // shown.
                        await PopupNavigation.PopAllAsync(true);
                    }
                    else
                    {
                        messageLabel.Text = errorMessage;
                        messageLabel.TextColor = Color.Red;
                    }
                }
                else
                {
                    // Offline taps skip validation entirely and show the instructions page
                    // modally.
                    await this.Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the handler, including one from the service call, surfaces
                // its raw message on the label.
                messageLabel.Text = ex.Message;
                messageLabel.TextColor = Color.Red;
                await PopupNavigation.PopAllAsync(true);
            }
        }

        bool CanProcess()
        {
            // Resetting both the field and the label first keeps an earlier error from lingering
            // after a new attempt.
            errorMessage = string.Empty;
            messageLabel.Text = errorMessage;
            // The checks form one else-if chain, so only the first failing rule is reported.
            // Because errorMessage was just emptied, each += behaves like a plain assignment.
            if (string.IsNullOrEmpty(etOldPassword.Text))
            {
                errorMessage = "Please enter Old Password";
            }
            else if (string.IsNullOrEmpty(etNewPassword.Text))
            {
                errorMessage += "Please enter New Password";
            }
            else if (etNewPassword.Text == etOldPassword.Text)
            {
                errorMessage += "New password should not be same as of old password";
            }
            else if (string.IsNullOrEmpty(etConfirmNewPassword.Text))
            {
                errorMessage += "Please enter Confirm New Password";
            }
            else if (etNewPassword.Text != etConfirmNewPassword.Text)
            {
                errorMessage += "New Password and Confirm New Password are not matched";
            }
            else if (!passwordRegex.Match(etNewPassword.Text).Success)
            {
                errorMessage += "New password must have minimum 6 letters with 1 lowercase, 1 uppercase, 1 number and 1 special character";
            }
            else if (!passwordRegex.Match(etConfirmNewPassword.Text).Success)
            {
                errorMessage += "Confirm password must have minimum 6 letters with 1 lowercase, 1 uppercase, 1 number and 1 special character";
            }

            // Returns true only when no rule set a message.
            return errorMessage == "";
        }
    }

}
