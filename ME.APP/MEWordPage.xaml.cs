/*
 * A word-puzzle game page. It loads a random word for the current game level and email from the
 * server, but only when a connection is present, and shows the word, its meaning and the player's
 * progress. A helper fills the on-screen layouts with letter and vowel entries. Check reads those
 * entries, and when all are filled and none has a red-component colour, it turns their placeholder
 * numbers into a maths expression that the player must solve. A correct answer adds the word's
 * length to the points, stores them in application properties, reports them to the server and
 * unlocks the next round. The fields words, eqResult and canNavigate carry that state between the
 * handlers, and GlobalConstants shares the layouts and the completion flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ME.APP.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ME.BusinessAccessLayer;
using Newtonsoft.Json;
using Plugin.Connectivity;
using ME.APP.Helper;
using System.Threading.Tasks;
using static Constants;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEWordPage : ContentPage
    {
        /// <summary>
        /// Holds the deserialized server word. It is null until a load succeeds, which is why the
        /// next-round handler tests it.
        /// </summary>
        WordsModel words;
        /// <summary>
        /// Rebuilt on every Check from each entry's placeholder number, letter entries first and
        /// then vowel entries, in child order.
        /// </summary>
        List<double> digitalNumbers = new List<double>();
        /// <summary>
        /// Both layouts start empty. After a load they refer to the on-screen stBox and
        /// stBoxVowels, so clearing and checking them acts on the visible entries.
        /// </summary>
        WrapLayout textBoxes = new WrapLayout();
        WrapLayout vowelBoxes = new WrapLayout();

        /// <summary>
        /// Space-separated TextColor strings of the checked entries, searched below for "R=1" to
        /// spot a colour with a full red component.
        /// </summary>
        string wordColors, vowelColors;
        /// <summary>
        /// Kept as text and compared verbatim with the typed answer, so a value of 12 accepts "12"
        /// but not "12.0".
        /// </summary>
        string eqResult;
        /// <summary>
        /// Set to true only by a correct submit with a readable stored points value. It gates the
        /// next round and makes New Word ask for confirmation.
        /// </summary>
        bool canNavigate;
        public MEWordPage()
        {

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasBackButton(this, false);
            lblGeneratedWord.HorizontalTextAlignment = TextAlignment.Center;
            lblGeneratedWord.VerticalTextAlignment = TextAlignment.Center;
            // The load is async void and not awaited, so the constructor finishes and wires the
            // taps while the word is still loading.
            GenerateTheWordView();
            var howToPlayTap = new TapGestureRecognizer();
            howToPlayTap.Tapped += showHowtoPlay_Tapped;
            stackHowToPlayHeading.GestureRecognizers.Add(howToPlayTap);

            var alphaHintTap = new TapGestureRecognizer();
            alphaHintTap.Tapped += ShowAlphaHint_Tapped;
            imgAlphaHint.GestureRecognizers.Add(alphaHintTap);

            var vowelHintTap = new TapGestureRecognizer();
            // Both hint images share one handler, which opens the alphabet reference popup.
            vowelHintTap.Tapped += ShowAlphaHint_Tapped;
            imgVowelHint.GestureRecognizers.Add(vowelHintTap);

        }
        protected override void OnAppearing()
        {
            // A successful Check disables the entry layouts, and they are enabled again each time
            // the page reappears.
            textBoxes.IsEnabled = true;
            vowelBoxes.IsEnabled = true;
            lblGeneratedWord.HorizontalTextAlignment = TextAlignment.Center;
            lblGeneratedWord.VerticalTextAlignment = TextAlignment.Center;
            base.OnAppearing();
        }
        void ShowAlphaHint_Tapped(object sender, EventArgs e)
        {
            Navigation.PushPopupAsync(new AlphabetReferencePage(),true);
        }
        void showHowtoPlay_Tapped(object sender, EventArgs e)
        {
            // Opening the section scrolls its heading to the top and shows the minus icon. Closing
            // it restores the plus icon.
            stackHowToPlay.IsVisible = !stackHowToPlay.IsVisible;
            if (stackHowToPlay.IsVisible)
            {
                wordslayout.ScrollToAsync(stackHowToPlayHeading, ScrollToPosition.Start, true);
                openingHowToPlay.Source = ImageSource.FromFile("minus");
            }
            else
            {
                openingHowToPlay.Source = ImageSource.FromFile("plus");
            }

        }
        async void GenerateTheWordView()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Disabled for the whole load so that a second request cannot start. Success
                    // and the exception path enable it again.
                    btnNewWord.IsEnabled = false;
                    
                    // After the first load these are the visible layouts themselves, so the old
                    // entries disappear here.
                    textBoxes.Children.Clear();
                    vowelBoxes.Children.Clear();
                    GlobalConstants.IsWordCompleted = 0;
                    // The request runs on the thread pool behind a loading popup. PopAllAsync then
                    // removes every popup before the reply is handled.
                    await App.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage(), true);
                    string result = await Task.Run(() => MEWordBAL.GetRandomWord("",GlobalConstants.GameLevel,GlobalConstants.Variable_Email));
                    await PopupNavigation.PopAllAsync();
                    //Word Selection & Generating text boxes
                    if (result != null && !result.Contains("Record not found"))
                    {
                        words = JsonConvert.DeserializeObject<WordsModel>(result);
                        string generatedWord = words.Word.ToUpper();
                        lblGeneratedWord.Text = generatedWord;
                        lblGeneratedWord.HorizontalTextAlignment = TextAlignment.Center;
                        lblGeneratedWord.VerticalTextAlignment = TextAlignment.Center;
                        lblWordMeaning.Text = "Meaning : " + words.Meaning;
                        // The helper replaces both fields with new layouts, whose children are
                        // moved into the on-screen layouts below. Each loop walks a ToList
                        // snapshot rather than the live Children collection.
                        MEGenerateTextboxHelper.GenerateTextbox(generatedWord, out textBoxes, out vowelBoxes);
                        lblGameProgress.Text = words.CompletedWordCount.ToString() + " out of " + words.TotalWordCount.ToString();
                        foreach (var child in textBoxes.Children.ToList())
                        {
                            stBox.Children.Add(child);
                        }
                        foreach (var child in vowelBoxes.Children.ToList())
                        {
                            stBoxVowels.Children.Add(child);
                        }
                        // The fields are pointed back at the on-screen layouts through
                        // GlobalConstants, so Check reads the entries that are actually shown.
                        GlobalConstants.textBoxes = this.stBox;
                        GlobalConstants.vowelBoxes = this.stBoxVowels;
                        textBoxes = GlobalConstants.textBoxes;
                        vowelBoxes = GlobalConstants.vowelBoxes;
                        btnNewWord.IsEnabled = true;
                    }
                    else
                    {
                        // A null reply, or one containing "Record not found", lands here. Reload
                        // calls this method again without awaiting it, and Cancel opens the
                        // instructions page modally.
                        bool ans = await App.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel");

                        if (ans)
                            GenerateTheWordView();
                        else
                            await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));

                    }
                }
                else
                {
                    await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }

            }
            catch (Exception)
            {
                // Closes any loading popup that is still open before the error alert appears.
                await PopupNavigation.PopAllAsync();
                await DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
                btnNewWord.IsEnabled = true;
            }
        }
        void btnCheck_Clicked(object sender, EventArgs e)
        {
            try
            {
                vowelColors = "";
                wordColors = "";
                digitalNumbers.Clear();
                bool isEntryEmpty = false;
                // Called before any colour is read, so the colour strings gathered below reflect
                // this check.
                MEGenerateTextboxHelper.CheckingResult(textBoxes, vowelBoxes);
                foreach (Entry oEntry in textBoxes.Children)
                {
                    wordColors = wordColors + oEntry.TextColor.ToString() + " ";
                    // A placeholder that does not parse as an integer throws here and falls to the
                    // catch below.
                    digitalNumbers.Add(Convert.ToInt32(oEntry.Placeholder));
                    // Only the first empty letter entry raises an alert and stops the loop. The
                    // colours gathered up to that point are partial, but isEntryEmpty blocks the
                    // success branch.
                    if (String.IsNullOrEmpty(oEntry.Text))
                    {
                        if (!isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for letters", "Ok");
                            isEntryEmpty = true;
                        }
                        break;
                    }
                }
                foreach (Entry oEntry in vowelBoxes.Children)
                {
                    vowelColors = vowelColors + oEntry.TextColor.ToString() + " ";
                    digitalNumbers.Add(Convert.ToInt32(oEntry.Placeholder));
                    // Once a letter entry has been found empty, this condition is never true, so
                    // the loop reads every vowel without a second alert.
                    if (String.IsNullOrEmpty(oEntry.Text) && !isEntryEmpty)
                    {
                        DisplayAlert("", "Please fill all fields for vowels", "Ok");
                        isEntryEmpty = true;
                        break;
                    }
                }
                // Success needs all entries filled and no colour printing R=1. An empty entry
                // shows only its own alert and skips the try-again message.
                if (!wordColors.Contains("R=1") && !vowelColors.Contains("R=1") && !isEntryEmpty)
                {
                    // The returned value is kept as text for Submit. The entry layouts are
                    // disabled until the page reappears, so the checked letters stay fixed.
                    double equationValue = GenerateMathsExpression.GetExpression(digitalNumbers, out string expression);
                    eqResult = equationValue.ToString();
                    lbEquation.Text = expression;
                    btnCheck.IsVisible = false;
                    stEqua.IsVisible = true;
                    DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status , (int)ErrorMessages.AnswerRightMsg), "Ok");
                    textBoxes.IsEnabled = false;
                    vowelBoxes.IsEnabled = false;
                }
                else if (!isEntryEmpty)
                {
                    DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail , (int)ErrorMessages.TryAgainMsg), "OK");
                }

            }
            catch (Exception)
            {
                DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
            }

        }
        async void OnSubmitClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (String.IsNullOrEmpty(etAns.Text))
                    {
                        await DisplayAlert("", "Please Enter the Value", "Ok");
                    }
                    else if (etAns.Text == eqResult)
                    {
                        etAns.TextColor = Color.Green;
                        etAns.BackgroundColor = Color.White;
                        btnSubmit.IsVisible = false;
                        // The award equals the word's length, so "APPLE" earns 5 points in both
                        // the global counter and the stored total.
                        GlobalConstants.Points += words.Word.Length;
                        // Application properties keep points as a string. When the key is missing,
                        // the value is only set to "0", and canNavigate stays unchanged.
                        if (Application.Current.Properties.ContainsKey("Points"))
                        {
                            try
                            {
                                // A stored value that is not a string reads as null through as,
                                // and Convert.ToInt32 turns null into 0. For example, "7" plus a
                                // five-letter word stores "12".
                                int points = Convert.ToInt32(Application.Current.Properties["Points"] as string);
                                Application.Current.Properties["Points"] = (points + words.Word.Length).ToString();
                                canNavigate = true;
                                btnNextRound.Opacity = 1;

                                var email = Application.Current.Properties["Email"] as string;
                                // The server update runs off the UI thread; its response is not
                                // inspected, and its failure goes on to the outer catch.
                                await Task.Run(() => MEWordBAL.UpdateGameWordPoints(email, words.WordID.ToString(), words.WordLevel, words.Word.Length.ToString(),"true"));
                            }
                            catch (FormatException)
                            {
                                // An unparsable stored value is reset to "0". The server update
                                // and the next-round unlock are both skipped.
                                Application.Current.Properties["Points"] = "0";
                            }
                        }
                        else
                        {
                            Application.Current.Properties["Points"] = "0";
                        }

                        // Set on every correct answer, whichever way the stored points were
                        // handled.
                        GlobalConstants.IsWordCompleted = 1;
                        await DisplayAlert("",SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg) + " you won "+ words.Word.Length+ " Points", "Ok");

                    }
                    else
                    {
                        etAns.TextColor = Color.Red;
                        etAns.BackgroundColor = Color.White;
                        await DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail , (int)ErrorMessages.TryAgainMsg), "OK");
                    }
                }
                else
                {
                    await DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");

            }
        }
        void OnClicked(object sender, EventArgs e)
        {
            // Opens the same alphabet popup as the hint images.
            Navigation.PushPopupAsync(new AlphabetReferencePage(), true);
        }
        async void OnNewWordClicked(object sender, EventArgs e)
        {
            try
            {
                // After a completed word the player must confirm before it is discarded. Otherwise
                // the reset happens at once. Both paths restore the check, equation and submit
                // controls, the answer field and the flag before loading.
                if (canNavigate)
                {
                    bool ans = await DisplayAlert("", "New word will loose word complete sequence, will you continue game", "New word", "Cancel");
                    if (ans)
                    {
                        stBox.Children.Clear();
                        stBoxVowels.Children.Clear();
                   
                    btnCheck.IsVisible = true;
                    stEqua.IsVisible = false;
                    btnSubmit.IsVisible = true;
                        canNavigate = false;
                        btnNextRound.Opacity = 0.5;
                        etAns.Text = string.Empty;

                        etAns.TextColor = Color.Black;
                        etAns.BackgroundColor = Color.White;
                        GlobalConstants.IsWordCompleted = 0;
                        GenerateTheWordView();
                    }
                }
                else
                {
                    stBox.Children.Clear();
                    stBoxVowels.Children.Clear();

                    btnCheck.IsVisible = true;
                    stEqua.IsVisible = false;
                    btnSubmit.IsVisible = true;
                    canNavigate = false;
                    btnNextRound.Opacity = 0.5;
                    etAns.Text = string.Empty;

                    etAns.TextColor = Color.Black;
                    etAns.BackgroundColor = Color.White;
                    GlobalConstants.IsWordCompleted = 0;
                    GenerateTheWordView();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("", ex.ToString(), "OK");
            }
        }
        async void OnHomeSelection(object sender, EventArgs e)
        {

            // Pushed onto the navigation stack, whereas load failures open the same page modally.
            await Navigation.PushAsync(new MEHome_InstructionsPage());


        }


        async void OnNextRoundClicked(object sender, EventArgs e)
        {
            // The next round needs both a loaded word and a correct submit. The WordsModel is
            // passed on unchanged to the synonym page.
            if (words != null && words.Word != null)
            {
                if (canNavigate)
                {
                    await Navigation.PushAsync(new MESynonymPage(words)); 
                }
                else
                {
                    await DisplayAlert("", "Please complete the word to enable next round", "OK");
                }
            }
            else
            {
                // Offers the same Reload or Cancel choice as a failed load.
                bool ans = await App.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel");

                if (ans)
                    GenerateTheWordView();
                else
                    await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so it cannot leave the page.
            return true;
        }
        async void Profile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MEUserProfile());
        }

        void Points_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PointsPage());
        }

        async void Settings_Clicked(object sender, EventArgs e)
        {
            // Only the "Level settings" choice opens the level popup. "Continue" keeps the current
            // game.
            var ans = await DisplayAlert("", "Changing level will loose word complete sequence, will you continue game", "Level settings", "Continue");
            if(ans)
            {
                await Navigation.PushPopupAsync(new MEGameLevelPage(), true); 
            }
            
        }

        async void GameShow_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GameShowPage());
        }
    }
}
