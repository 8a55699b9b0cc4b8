/*
 * Shows a user's game points by category (words, synonyms, antonyms) and by level (novice,
 * competent, expert). The constructor wires tap handlers on three category layouts and three level
 * views, then starts GetAllPoints. GetAllPoints fetches a JSON string for the stored email off the
 * UI thread, replaces userAllPoints and fills in the total and the novice figures. Tapping a
 * category moves the one shared stackWordDisplay view under that header, sets the three flags so
 * only that category is true, and resets to novice. Tapping a level reads the flags to choose
 * which count and points to show, and turns that level's indicator black.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ME.APP.Helper;
using ME.APP.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PointsPage : ContentPage
    {
        /// <summary>
        /// Holds defaults until GetAllPoints assigns a new deserialized object. BindingContext is
        /// not reset then, so it still refers to this first instance, and the labels are set
        /// directly in code instead.
        /// </summary>
        UserAllPoints userAllPoints = new UserAllPoints();
        /// <summary>
        /// The level methods test these flags in the order Words, Synonyms, Antonyms, so the first
        /// true flag wins. If none is true, the labels keep their text but the level indicators
        /// still change colour.
        /// </summary>
        bool WordsActive = true;
        bool SynonymsActive;
        bool AntonymsActive;
        /// <summary>
        /// Prefix for the completed-count label; for example, a count of 12 gives "COMPLETED WORDS
        /// : 12".
        /// </summary>
        string compWrds = "COMPLETED WORDS : ";
        public PointsPage()
        {
            InitializeComponent();
            BindingContext = userAllPoints;

            // Six recognizers, one per tappable view. Each routes to its own handler.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += WordLayoutTap_Tapped;
            wordLayout.GestureRecognizers.Add(tapGestureRecognizer);

            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += SynonymLayoutTap_Tapped;
            synonymLayout.GestureRecognizers.Add(tapGestureRecognizer2);

            var tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += AntonymLayoutTap_Tapped;
            antonymLayout.GestureRecognizers.Add(tapGestureRecognizer3);

            var tapGestureRecognizer4 = new TapGestureRecognizer();
            tapGestureRecognizer4.Tapped += NoviceTap_Tapped;
            stNovice.GestureRecognizers.Add(tapGestureRecognizer4);

            var tapGestureRecognizer5 = new TapGestureRecognizer();
            tapGestureRecognizer5.Tapped += CompetentTap_Tapped;
            stCompetent.GestureRecognizers.Add(tapGestureRecognizer5);

            var tapGestureRecognizer6 = new TapGestureRecognizer();
            tapGestureRecognizer6.Tapped += ExpertTap_Tapped;
            stExpert.GestureRecognizers.Add(tapGestureRecognizer6);
            // GetAllPoints is async void, so the constructor returns before any data arrives.
            // Until then the page shows the defaults of the empty UserAllPoints.
            GetAllPoints();
        }
        void ExpertTap_Tapped(object sender, EventArgs e)
        {
            ExpertMethod();
        }
        /// <summary>
        /// The flags choose which category's expert count and points to show. The three bv views
        /// form the level indicator: black marks the selected level and white marks the other two.
        /// </summary>
        void ExpertMethod()
        {
            if (WordsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.WordLevelExpertCompletedCount;
                lblPointsValue.Text = userAllPoints.WordLevelExpertPoints.ToString();
            }
            else if (SynonymsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.SynonymsLevelExpertCompletedCount;
                lblPointsValue.Text = userAllPoints.SynonymsLevelExpertPoints.ToString();
            }
            else if (AntonymsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.AntynonymsLevelExpertCompletedCount;
                lblPointsValue.Text = userAllPoints.AntynonymsLevelExpertPoints.ToString();
            }
            bvExpert.BackgroundColor = Color.Black;
            bvCompetent.BackgroundColor = Color.White;
            bvNovice.BackgroundColor = Color.White;


        }
        void CompetentTap_Tapped(object sender, EventArgs e)
        {
            CompetentMethod();
        }
        /// <summary>
        /// Same pattern as ExpertMethod, reading the competent fields and highlighting bvCompetent.
        /// </summary>
        void CompetentMethod()
        {
            if (WordsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.WordLevelCompetentCompletedCount;
                lblPointsValue.Text = userAllPoints.WordLevelCompetentPoints.ToString();
            }
            else if (SynonymsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.SynonymsLevelCompetentCompletedCount;
                lblPointsValue.Text = userAllPoints.SynonymsLevelCompetentPoints.ToString();
            }
            else if (AntonymsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.AntynonymsLevelCompetentCompletedCount;
                lblPointsValue.Text = userAllPoints.AntynonymsLevelCompetentPoints.ToString();
            }
            bvCompetent.BackgroundColor = Color.Black;
            bvNovice.BackgroundColor = Color.White;
            bvExpert.BackgroundColor = Color.White;


        }
        void NoviceTap_Tapped(object sender, EventArgs e)
        {
            NoviceMethod();
        }
        /// <summary>
        /// Besides handling the novice tap, this is the default view called after every category
        /// switch and after the points load.
        /// </summary>
        void NoviceMethod()
        {
            if (WordsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.WordLevelNoviceCompletedCount;
                lblPointsValue.Text = userAllPoints.WordLevelNovicePoints.ToString();
            }
            else if (SynonymsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.SynonymsLevelNoviceCompletedCount;
                lblPointsValue.Text = userAllPoints.SynonymsLevelNovicePoints.ToString();
            }
            else if (AntonymsActive)
            {
                lblCompletedWords.Text = compWrds + userAllPoints.AntynonymsLevelNoviceCompletedCount;
                lblPointsValue.Text = userAllPoints.AntynonymsLevelNovicePoints.ToString();
            }
            bvNovice.BackgroundColor = Color.Black;
            bvCompetent.BackgroundColor = Color.White;
            bvExpert.BackgroundColor = Color.White;


        }
        void AntonymLayoutTap_Tapped(object sender, EventArgs e)
        {
            // The new flag is set before the try block, but the other flags are cleared only at
            // its end. If a step in between throws, two flags stay true and WordsActive or
            // SynonymsActive takes precedence.
            AntonymsActive = true;
            try
            {
                // stackWordDisplay is a single view, so it is taken out of the other two layouts
                // before being added here. It then appears under only one header at a time.
                // Removing it from a layout that does not hold it has no effect.
                if (!antonymLayout.Children.Contains(stackWordDisplay))
                {
                    wordLayout.Children.Remove(stackWordDisplay);
                    synonymLayout.Children.Remove(stackWordDisplay);
                    antonymLayout.Children.Add(stackWordDisplay);
                }

                // The active header is orange with white text and the other two are grey with
                // black text. The minus icon marks the open section and plus marks the closed
                // ones.
                antonymLayoutHeader.BackgroundColor = Color.FromHex("#FF5C00");
                lblAntonymsDisplay.TextColor = Color.White;

                synonymLayoutHeader.BackgroundColor = Color.FromHex("#D3D3D3");
                lblSynonymsDisplay.TextColor = Color.Black;

                wordLayoutHeader.BackgroundColor = Color.FromHex("#D3D3D3");
                lblWordsDisplay.TextColor = Color.Black;

                imgOpenAntonymsDisplay.Source = ImageSource.FromFile("minus");
                imgOpenWordDisplay.Source = ImageSource.FromFile("plus");
                imgOpenSynonymsDisplay.Source = ImageSource.FromFile("plus");
                WordsActive = false;
                SynonymsActive = false;
                // Switching category always falls back to the novice level, so counts from the
                // previously chosen level are not left on screen under the new category.
                NoviceMethod();
            }
            catch (Exception)
            {

            }

        }
        void SynonymLayoutTap_Tapped(object sender, EventArgs e)
        {
            // Same ordering as the antonym handler: this flag is set first, and the other two are
            // cleared only at the end of the try block.
            SynonymsActive = true;
            try
            {
                if (!synonymLayout.Children.Contains(stackWordDisplay))
                {
                    wordLayout.Children.Remove(stackWordDisplay);
                    antonymLayout.Children.Remove(stackWordDisplay);
                    synonymLayout.Children.Add(stackWordDisplay);
                }

                synonymLayoutHeader.BackgroundColor = Color.FromHex("#FF5C00");
                lblSynonymsDisplay.TextColor = Color.White;

                antonymLayoutHeader.BackgroundColor = Color.FromHex("#D3D3D3");
                lblAntonymsDisplay.TextColor = Color.Black;

                wordLayoutHeader.BackgroundColor = Color.FromHex("#D3D3D3");
                lblWordsDisplay.TextColor = Color.Black;

                imgOpenSynonymsDisplay.Source = ImageSource.FromFile("minus");
                imgOpenWordDisplay.Source = ImageSource.FromFile("plus");
                imgOpenAntonymsDisplay.Source = ImageSource.FromFile("plus");
                WordsActive = false;
                AntonymsActive = false;
                NoviceMethod();
            }
            catch (Exception)
            {

            }
        }

        void WordLayoutTap_Tapped(object sender, EventArgs e)
        {
            // Mirrors the other two category handlers with the word layout as the target.
            WordsActive = true;
            try
            {
                if (!wordLayout.Children.Contains(stackWordDisplay))
                {
                    synonymLayout.Children.Remove(stackWordDisplay);
                    antonymLayout.Children.Remove(stackWordDisplay);
                    wordLayout.Children.Add(stackWordDisplay);
                }

                wordLayoutHeader.BackgroundColor = Color.FromHex("#FF5C00");
                lblWordsDisplay.TextColor = Color.White;

                antonymLayoutHeader.BackgroundColor = Color.FromHex("#D3D3D3");
                lblAntonymsDisplay.TextColor = Color.Black;

                synonymLayoutHeader.BackgroundColor = Color.FromHex("#D3D3D3");
                lblSynonymsDisplay.TextColor = Color.Black;

                imgOpenWordDisplay.Source = ImageSource.FromFile("minus");
                imgOpenSynonymsDisplay.Source = ImageSource.FromFile("plus");
                imgOpenAntonymsDisplay.Source = ImageSource.FromFile("plus");
                SynonymsActive = false;
                AntonymsActive = false;
                NoviceMethod();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Any navigation exception is swallowed, so a failed pop leaves the user on this page
        /// without a message.
        /// </summary>
        async void OnBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }

        async void OnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Pops to the root page only when the user confirms; Cancel leaves the navigation
                // stack as it is.
                bool isok = await DisplayAlert("", "Are you sure to redirect to Home", "Ok", "Cancel");
                if (isok)
                    await Navigation.PopToRootAsync();
            }
            catch (Exception)
            {

            }
        }
        public async void GetAllPoints()
        {
            try
            {
                // When offline, only an alert is shown. No loading popup is pushed, and the page
                // keeps its default values.
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The loading popup is pushed before the request. It is closed on the reply
                    // path and again in the catch block.
                    await Navigation.PushPopupAsync(new MELoadingPage());
                    // If the stored value is not a string, "as" gives null and null is passed to
                    // the request. If the key is missing, the indexer throws and control goes to
                    // the catch block.
                    string Email = Application.Current.Properties["Email"] as string;
                    // Task.Run runs the blocking server call on a worker thread. The await then
                    // resumes here, so the labels are updated after the call returns.
                    var result = await Task.Run(() => BusinessAccessLayer.MEWordBAL.GetGamePoints(Email));
                    await PopupNavigation.PopAllAsync();
                    // The presence of the field name "AllCompletedWordsCount" is used as the sign
                    // that the reply is points JSON. A null reply or any other text takes the
                    // error branch.
                    if (result != null && result.Contains("AllCompletedWordsCount"))
                    {
                        // The field is replaced, not updated in place. The level methods read from
                        // this new object from now on.
                        userAllPoints = JsonConvert.DeserializeObject<UserAllPoints>(result);
                        lblTotalPoints.Text = userAllPoints.AllPoints.ToString();
                        // Shows the novice figures for whichever category flag is set, which is
                        // Words unless a category was tapped before the reply came back.
                        NoviceMethod();
                    }
                    else
                    {
                        // This pops the main page's navigation stack rather than this page's own,
                        // and then shows the alert from this page.
                        await Application.Current.MainPage.Navigation.PopToRootAsync();
                        await DisplayAlert("", "Unable to Connect Server", "Ok");
                    }
                    
                   
                }
                else
                {

                    await Application.Current.MainPage.DisplayAlert("", "Please check your Internet Connectivity", "Ok");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one during deserialization, closes the popups and
                // shows the same message as a bad reply.
                await PopupNavigation.PopAllAsync();
                await DisplayAlert("", "Unable to Connect Server", "Ok");
            }
        }
    }
}
