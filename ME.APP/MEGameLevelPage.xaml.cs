/*
 * Shows a popup where the player picks one of three game levels, and highlights the level already
 * stored in the shared Helper.GlobalConstants.GameLevel. Each level handler checks whether the
 * pick is a change. A change is accepted only online, and it then starts a new MEWordPage modally
 * unless Helper.GlobalConstants.IsHome is set. After that, the handler highlights the picked
 * button, clears IsHome and closes every popup. Tapping closePointsPopup closes the popups without
 * touching either shared value.
 */
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEGameLevelPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public MEGameLevelPage()
        {
            // InitializeComponent must run first, because SetGameLevel sets images on buttons that
            // the XAML creates.
            InitializeComponent();
            SetGameLevel();
            // The tap recognizer makes closePointsPopup act as a close button.
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += ClosePopup_Tapped;
            closePointsPopup.GestureRecognizers.Add(gestureRecognizer);
        }

        /// <summary>
        /// PopAllAsync empties the whole popup stack, not just this page, and GameLevel and IsHome
        /// stay as they were.
        /// </summary>
        async void ClosePopup_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync();
        }

        /// <summary>
        /// Expert is stored as "C", Competent as "B" and Novice as "A". Re-picking the current
        /// level skips the connectivity check and the restart, and only re-highlights the button
        /// and closes. Offline, another level is refused and the popup stays open.
        /// </summary>
        private async void OnExpertClicked(object sender, EventArgs e)
        {
            try
            {
                // Offline, GameLevel keeps its old value, and the popup stays open with the old
                // level highlighted.
                if (Helper.GlobalConstants.GameLevel != "C")
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        Helper.GlobalConstants.GameLevel = "C";
                        // When IsHome is false, the new word page is pushed before the popup
                        // closes, so the game restarts at the level just stored.
                        if (!Helper.GlobalConstants.IsHome)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new MEWordPage()));
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                        return;
                    }
                }
                // All three images are set here, because SetGameLevel only ever sets the active
                // image and would leave an earlier highlight in place.
                btnExpert.Image = "expert_active";
                btnNovice.Image = "novice";
                btnCompetent.Image = "competent";
                // IsHome is cleared on every path that closes the popup here, so the next pick made
                // from this popup restarts the game even if it was opened from home.
                Helper.GlobalConstants.IsHome = false;

                await PopupNavigation.PopAllAsync();
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Follows the same steps as the Expert handler, using the code "B" and the
        /// competent_active image.
        /// </summary>
        private async void OnCompetentClicked(object sender, EventArgs e)
        {
            try
            {
                if (Helper.GlobalConstants.GameLevel != "B")
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        Helper.GlobalConstants.GameLevel = "B";
                        if (!Helper.GlobalConstants.IsHome)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new MEWordPage()));
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                        return;
                    }
                }
                btnExpert.Image = "expert";
                btnNovice.Image = "novice";
                btnCompetent.Image = "competent_active";

                Helper.GlobalConstants.IsHome = false;
                await PopupNavigation.PopAllAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Follows the same steps as the Expert handler, using the code "A" and the novice_active
        /// image.
        /// </summary>
        private async void OnNoviceClicked(object sender, EventArgs e)
        {
            try
            {
                if (Helper.GlobalConstants.GameLevel != "A")
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        Helper.GlobalConstants.GameLevel = "A";
                        if (!Helper.GlobalConstants.IsHome)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new MEWordPage()));
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "OK");
                        return;
                    }
                }
                btnExpert.Image = "expert";
                btnNovice.Image = "novice_active";
                btnCompetent.Image = "competent";

                Helper.GlobalConstants.IsHome = false;
                await PopupNavigation.PopAllAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Switches only the button that matches the stored code to its active image, and leaves
        /// the other two with the images set in XAML.
        /// </summary>
        public void SetGameLevel()
        {
            // For example, a stored "B" sets btnCompetent.Image to "competent_active". Any value
            // other than "A", "B" or "C" matches no case, so no button is highlighted.
            switch (Helper.GlobalConstants.GameLevel)
            {
                case "A":
                    {
                        btnNovice.Image = "novice_active";
                    }
                    break;
                case "B":
                    {
                        btnCompetent.Image = "competent_active";
                    }
                    break;
                case "C":
                    {
                        btnExpert.Image = "expert_active";
                    }
                    break;
            }
        }
    }
}
