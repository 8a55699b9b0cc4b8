/*
 * Backs the login screen. Email and Password are bound to the entries, and LoginCommand runs
 * CanLogin, which leaves the first broken rule in errorMessage. If no rule is broken it hands off
 * to LoginHelper.GetLoginDetails; otherwise it alerts the message.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ME.APP.Helper;
using Xamarin.Forms;

namespace ME.APP.ViewModels
{
    /// <summary>
    /// View model for the login screen. It checks the input as the sign-up does, then signs in through
    /// LoginHelper.
    /// </summary>
    class LoginViewModel : INotifyPropertyChanged
    {
        Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");

        string email = string.Empty;
        string password = string.Empty;
        string errorMessage = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        public Command LoginCommand { get; }

        public LoginViewModel()
        {
            LoginCommand = new Command(async () => await ProcessLogin());
        }

        /// <summary>
        /// The setters pass their names explicitly, so bound entries refresh for exactly that
        /// property.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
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

        private async Task ProcessLogin()
        {
            if (CanLogin())
            {
                // GetLoginDetails is async void and is not awaited, so this method returns while
                // sign-in still runs, and LoginHelper reports its own failures.
                LoginHelper.GetLoginDetails(Email, Password);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, errorMessage, "OK");
            }
        }

        /// <summary>Reports only the first failing rule. An empty message means the input is valid.</summary>
        private bool CanLogin()
        {
            // Cleared on each call, so an old message cannot block a valid login.
            errorMessage = string.Empty;
            // The order is empty e-mail, then e-mail format, then empty password, so "x" with no
            // password reports the e-mail format first.
            if (string.IsNullOrEmpty(email))
            {
                errorMessage = "Please enter Email Address";
            }
            else if (!regex.Match(email).Success)
            {
                errorMessage = "Please enter valid Email address";
            }
            else if (string.IsNullOrEmpty(password))
            {
                errorMessage = "Please enter Password";
            }
            // An empty message is the only sign that every check passed.
            return errorMessage == "";
        }
    }
}
