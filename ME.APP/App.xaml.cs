/*
 * Picks the app's first page at startup from the saved session. The app opens the instructions
 * page, inside a navigation page, only when a stored token, expiry date and email are all
 * non-empty and the expiry date is not before today. In that case it copies the email and token
 * into GlobalConstants and restores the saved points. In every other case, including any
 * exception, it shows MainPage.
 */
using ME.APP.Helper;
using Plugin.InAppBilling;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
	public partial class App : Application
    {
        public static bool IsUserLoggedIn { get; set; }

        public static int ScreenHeight { get; set; } = 0;
        public static int ScreenWidth { get; set; } = 0;

        public App()
		{
			try
			{
				InitializeComponent();

                if (Application.Current.Properties.ContainsKey("Token") && Application.Current.Properties.ContainsKey("TokenExpiryDate")
                    && Application.Current.Properties.ContainsKey("Email"))
                {
                    // Values are read with "as string", so a stored non-string becomes null and
                    // fails the emptiness check below.
                    string Token = Application.Current.Properties["Token"] as string;
                    string ExpiryDate = Application.Current.Properties["TokenExpiryDate"] as string;
                    string Email = Application.Current.Properties["Email"] as string;

                    // DateTime.Today is midnight, so an expiry date equal to today still counts as
                    // valid. Text that cannot be parsed throws and ends in the catch below.
                    bool isvalidDate = Convert.ToDateTime(ExpiryDate) >= DateTime.Today;

                    if ((!string.IsNullOrEmpty(Token) && !string.IsNullOrEmpty(ExpiryDate) && !string.IsNullOrEmpty(Email))
                        && isvalidDate)
                    {
                        GlobalConstants.Variable_Email = Email;
                        GlobalConstants.Variable_Token = Token;

                        if (Application.Current.Properties.ContainsKey("Points"))
                        {
                            try
                            {
                                // A stored value such as "abc" throws here; the catch resets the
                                // saved value to "0" but leaves GlobalConstants.Points as it was.
                                GlobalConstants.Points = Convert.ToInt32(Application.Current.Properties["Points"] as string);
                            }
                            catch
                            {
                                Application.Current.Properties["Points"] = "0";
                            }
                        }
                        else
                        {
                            Application.Current.Properties["Points"] = "0";
                        }

                        MainPage = new NavigationPage(new MEHome_InstructionsPage());
                    }
                    else
                    {
                        MainPage = new MainPage();
                    }
                }
                else
                {
                    MainPage = new MainPage();
                }
            }
			catch (Exception)
			{
                MainPage = new MainPage();
            }
		}

		protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps

		}

		protected override void OnResume()
		{
			// Handle when your app resumes

		}
	}
}
