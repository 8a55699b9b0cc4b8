/*
 * Code-behind of the about page; it only loads its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEAboutUs : ContentPage
    {
        public MEAboutUs()
        {
            InitializeComponent();
        }
    }
}
