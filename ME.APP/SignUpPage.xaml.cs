/*
 * Code-behind of the sign-up screen: it binds a SignupViewModel that does the sign-up and offers a
 * way to the login page.
 */
using ME.APP.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        public SignUpPage()
        {
            InitializeComponent();
            BindingContext = new SignupViewModel();
        }

        async void OnLoginClicked(object sender, EventArgs e)
        {
            // The login page is pushed as a modal over this page, not put in its place.
            await Navigation.PushModalAsync(new MainPage());
        }
    }
}
