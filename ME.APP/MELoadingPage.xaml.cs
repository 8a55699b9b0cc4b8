using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    /// <summary>The popup shown while a call to the service runs.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MELoadingPage : PopupPage
    {
        public MELoadingPage()
        {
            InitializeComponent();
        }
    }
}
