/*
 * Shows a popup page whose closeInstructions element closes it when tapped, by clearing the whole
 * Rg.Plugins popup stack. Any exception during setup or closing is swallowed silently.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace ME.APP
{
    public partial class InstructionsPage : PopupPage
    {
        public InstructionsPage()
        {
            try
            {
                InitializeComponent();
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += ClosePopup_Tapped;
                closeInstructions.GestureRecognizers.Add(tapGestureRecognizer);
            }
            catch (Exception)
            {

            }
        }

        async void ClosePopup_Tapped(object sender, EventArgs e)
        {
            try
            {
                // PopAllAsync removes every popup on the stack with animation, not only this page.
                await PopupNavigation.PopAllAsync(true);
            }
            catch (Exception)
            {

            }
        }
    }
}
