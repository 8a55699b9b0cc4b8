/*
 * Code-behind for a forgot-password screen. The constructor hooks the platform keyboard helper's
 * shown and hidden events to show or hide an extra view and scroll the layout. It then binds a new
 * ForgotPasswordViewModel. The tap and click handlers open the sign-up or main page modally.
 */
using ME.APP.Helper;
using ME.APP.Interface;
using ME.APP.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        ForgotPasswordViewModel forgotViewModel;

        public ForgotPasswordPage()
        {
            InitializeComponent();
            // Any failure while resolving or subscribing to the keyboard helper is swallowed, so
            // the view model below is still bound.
            try
            {
                IKeyboardHelper keyboardHelper = DependencyService.Get<IKeyboardHelper>();
                keyboardHelper.KeyboardIsHidden += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        // The scroll to vertical offset 40 is started but not awaited, so the
                        // extra view is hidden right away.
                        scrollayout.ScrollToAsync(0, 40, true);
                        extra.IsVisible = false;
                    }
                    catch (Exception)
                    {

                    }
                };
                keyboardHelper.KeyboardIsShown += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        // When the keyboard shows, the extra view is revealed and the scroll
                        // layout is enabled.
                        extra.IsVisible = true;
                        scrollayout.IsEnabled = true;
                    }
                    catch (Exception)
                    {

                    }
                };
            }
            catch (Exception)
            {

            }

           
            forgotViewModel = new ForgotPasswordViewModel();
            BindingContext = forgotViewModel;
        }

        /// <summary>
        /// Each handler pushes a new page instance modally on top of this one instead of replacing
        /// it.
        /// </summary>
        async void Signup_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SignUpPage());
        }
        async void Login_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new MainPage());
        }
        async void OnSignupClicked()
        {
            await Navigation.PushModalAsync(new SignUpPage());
        }

        async void OnLoginClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new MainPage());
        }
    }
}
