using ME.APP.Helper;
using Xamarin.Forms;

namespace ME.APP.ViewModels
{
    /// <summary>Logs out: forgets the stored session, so that the next start asks to log in, and shows the login screen.</summary>
    public class LogoutViewModel
    {
        public Command LogoutCommand { get; }

        public LogoutViewModel()
        {
            LogoutCommand = new Command(async () =>
            {
                Application.Current.Properties.Remove("Token");
                Application.Current.Properties.Remove("TokenExpiryDate");
                Application.Current.Properties.Remove("Email");
                GlobalConstants.Variable_Email = null;
                GlobalConstants.Variable_Token = null;
                await Application.Current.SavePropertiesAsync();
                Application.Current.MainPage = new MainPage();
            });
        }
    }
}
