/*
 * Shows an alphabet reference as a popup page that the user can dismiss.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    public partial class AlphabetReferencePage : PopupPage
    {
        public AlphabetReferencePage()
        {
			InitializeComponent();
		}

        private async void OnClose(object sender, EventArgs e)
        {
            // Passing true animates the dismissal, and PopAllAsync clears every open popup, not
            // only this page.
            await PopupNavigation.PopAllAsync(true);
        }
	}
}
