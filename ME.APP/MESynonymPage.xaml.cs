/*
 * Runs the synonym round of a word game. A word comes from the caller or from the server, and the
 * player types one of its accepted synonyms. The player then fills the letter and vowel boxes
 * built from that synonym, and finally enters the value of an expression made from the boxes'
 * numbers. The handlers run in order: btnCheck_Clicked first acts as Submit and then as Check,
 * then OnSubmitClicked compares the answer and awards points, and OnNextRoundClicked passes the
 * same word on to MEAntonymPage. The fields carry state between these handlers, and
 * OnNewWordClicked resets that state and loads a fresh word.
 */
using ME.BusinessAccessLayer;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ME.APP.Helper;
using static Constants;
using ME.APP.Model;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MESynonymPage : ContentPage
    {
        /// <summary>
        /// The current word. It is null until the constructor sets it or GenerateTheWordView loads
        /// one, and OnNewWordClicked sets it back to null.
        /// </summary>
        WordsModel words;
        /// <summary>
        /// Numbers read from the box placeholders, letter boxes first and vowel boxes after. The
        /// list is cleared on each Check and then passed to GetExpression.
        /// </summary>
        private List<double> digitalNumbers = new List<double>();
        /// <summary>
        /// These start as empty layouts. The Submit branch replaces them through the out parameters
        /// and then points them at stBox and stBoxVowels, so later code acts on the boxes on
        /// screen.
        /// </summary>
        WrapLayout textBoxes = new WrapLayout();
        WrapLayout vowelBoxes = new WrapLayout();
        /// <summary>
        /// Space-separated TextColor strings of the boxes, rebuilt on every Check and searched for
        /// "R=1".
        /// </summary>
        string wordColors;
        string vowelColors;
        /// <summary>
        /// The expression's value as text. OnSubmitClicked compares the player's answer to it as a
        /// string.
        /// </summary>
        string eqResult;
        /// <summary>
        /// Gates OnNextRoundClicked. It is set true only after a correct answer on the path where a
        /// stored "Points" value parses, and false again on a new word.
        /// </summary>
        bool canNavigate;

        public MESynonymPage(WordsModel receivedModel) 
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, "");
            // No back button is shown, and OnBackButtonPressed also blocks the hardware back, so
            // the page is left only through the buttons and toolbar.
            NavigationPage.SetHasBackButton(this, false);

            words = receivedModel;

            // Not awaited. If a word was passed in, it is shown straight away; with null it is
            // fetched from the server.
            GenerateTheWordView();

            TapGestureRecognizer howToPlayTap = new TapGestureRecognizer();
            howToPlayTap.Tapped += showHowtoPlay_Tapped;
            stackHowToPlayHeading.GestureRecognizers.Add(howToPlayTap);

            TapGestureRecognizer alphaHintTap = new TapGestureRecognizer();
            alphaHintTap.Tapped += ShowAlphaHint_Tapped;
            imgAlphaHint.GestureRecognizers.Add(alphaHintTap);

            TapGestureRecognizer vowelHintTap = new TapGestureRecognizer();
            vowelHintTap.Tapped += ShowAlphaHint_Tapped;
            // Both hint images share one handler and open the same alphabet reference popup.
            imgVowelHint.GestureRecognizers.Add(vowelHintTap);
        }

        #region Other Methods


        private void showHowtoPlay_Tapped(object sender, EventArgs e)
        {
            stackHowToPlay.IsVisible = !stackHowToPlay.IsVisible;
            if (stackHowToPlay.IsVisible)
            {
                // Not awaited, so the icon changes at once while the scroll runs.
                wordslayout.ScrollToAsync(stackHowToPlayHeading, ScrollToPosition.MakeVisible, true);
                openingHowToPlay.Source = ImageSource.FromFile("minus");
            }
            else
            {
                openingHowToPlay.Source = ImageSource.FromFile("plus");
            }
        }
        /// <summary>
        /// async void, so callers cannot await it. Its code up to the first await runs at once in
        /// the caller, and any later exception is handled by the catch below, not by the caller.
        /// </summary>
        private async void GenerateTheWordView()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // After a Submit these fields refer to stBox and stBoxVowels, so this also
                    // clears the boxes on screen.
                    textBoxes.Children.Clear();
                    vowelBoxes.Children.Clear();

                    etSyn.Text = "";
                    etAns.Text = "";
                    btnCheck.Text = "Submit";
                    stMainBox.IsVisible = false;

                    // A word from the constructor skips the server call. Only a null word triggers
                    // a fetch.
                    if (words == null)
                    {
                        GlobalConstants.IsWordCompleted = 0;
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage(), true);
                        // The fetch runs on a background thread while the loading popup is shown.
                        // A null result leads to the reload prompt.
                        var randomWords = await Task.Run(() => MEWordBAL.GetRandomWord("", GlobalConstants.GameLevel, GlobalConstants.Variable_Email));
                        await PopupNavigation.PopAllAsync();
                        if (randomWords != null)
                        {
                            words = JsonConvert.DeserializeObject<WordsModel>(randomWords);
                        }
                        else
                        {
                            var reload = await Application.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel");
                            if (reload)
                            {
                                // Retries by calling itself without await; return stops this call
                                // from using the null words.
                                GenerateTheWordView();
                            }
                            else
                            {
                                await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                            }
                            return;
                        }
                    }

                    // A missing Word, Suggestion or Meaning throws here; the catch below then
                    // shows the connection alert and closes any popups.
                    lblGeneratedWord.Text = words.Word.ToUpper();
                    // Adds a space after each comma for display, for example "happy,glad" becomes
                    // "happy, glad". The model itself is changed.
                    words.Suggestion = words.Suggestion.Replace(",", ", ");
                    lblWordMeaning.Text = "Meaning : " + words.Meaning;
                    lbSynonyms.Text = "Hint : " + words.Suggestion.Trim();
                    // Shows progress such as "3 out of 10" from the model's counts.
                    lblGameProgress.Text = words.CompletedWordCount.ToString() + " out of " + words.TotalWordCount.ToString();
                }
                else
                {
                    await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }
            }
            catch (Exception)
            {
                await DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
                await PopupNavigation.PopAllAsync(true);
                
            }
        }
        /// <summary>
        /// One button with two modes chosen by its text. "Submit" accepts the synonym and builds
        /// the boxes, and "Check" scores the filled boxes.
        /// </summary>
        private void btnCheck_Clicked(object sender, EventArgs e)
        {
            try
            {
                wordColors = "";
                vowelColors = "";


                string acceptedSynonyms = words.CorrectAnswer.ToUpper();

                if (btnCheck.Text == "Submit")
                {

                    if (string.IsNullOrEmpty(etSyn.Text.Trim()))
                    {
                        DisplayAlert("", "Please enter any Synonym", "OK");
                    }
                    else if (!acceptedSynonyms.Split(',').Select(s => s.Trim()).Contains(etSyn.Text.ToUpper().Trim()))
                    {
                        DisplayAlert("", "Please enter correct Synonym", "OK");
                    }
                    else
                    {
                        // Only after acceptance is everything but letters, digits and underscore
                        // removed, so "ice-cream" becomes "icecream". The box count and points use
                        // this stripped text.
                        etSyn.Text = Regex.Replace(etSyn.Text, @"[^\w\d]", "");
                        btnCheck.Text = "Check";
                        stMainBox.IsVisible = true;

                        // The helper returns new layouts through the out parameters. Their entries
                        // are then moved onto the page's own layouts.
                        MEGenerateTextboxHelper.GenerateTextbox(etSyn.Text.ToUpper(), out textBoxes, out vowelBoxes);

                        // ToList takes a snapshot, so the loop walks a fixed list while each entry
                        // is added to stBox.
                        foreach (View entry in textBoxes.Children.ToList())
                        {
                            stBox.Children.Add(entry);
                        }
                        foreach (View entry in vowelBoxes.Children.ToList())
                        {
                            stBoxVowels.Children.Add(entry);
                        }

                        GlobalConstants.textBoxes = stBox;
                        GlobalConstants.vowelBoxes = stBoxVowels;

                        // From here the fields point at the layouts on screen, so Check reads the
                        // entries the player typed into, and IsEnabled below acts on them.
                        textBoxes = GlobalConstants.textBoxes;
                        vowelBoxes = GlobalConstants.vowelBoxes;
                        // Locks the synonym while its boxes exist. OnNewWordClicked unlocks it.
                        etSyn.IsEnabled = false;
                    }
                }
                else
                {
                    wordColors = "";
                    vowelColors = "";
                    digitalNumbers.Clear();
                    bool isEntryEmpty = false;
                    // Called before the loops, which then read each entry's TextColor after this
                    // call.
                    MEGenerateTextboxHelper.CheckingResult(textBoxes, vowelBoxes);

                    foreach (Entry txt in textBoxes.Children)
                    {
                        wordColors = wordColors + txt.TextColor.ToString() + " ";
                        // Each box's Placeholder holds its number. A placeholder that is not an
                        // integer throws here and ends in the catch below.
                        digitalNumbers.Add(Convert.ToInt32(txt.Placeholder));
                        // The loop stops at the first empty box. Because of isEntryEmpty, the vowel
                        // loop only adds colours and numbers and shows no second alert.
                        if (string.IsNullOrEmpty(txt.Text) && !isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for letters", "Ok");
                            isEntryEmpty = true;
                            break;
                        }
                    }
                    foreach (Entry txt in vowelBoxes.Children)
                    {
                        vowelColors = vowelColors + txt.TextColor.ToString() + " ";
                        digitalNumbers.Add(Convert.ToInt32(txt.Placeholder));
                        if (string.IsNullOrEmpty(txt.Text) && !isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for vowels", "Ok");
                            isEntryEmpty = true;
                            break;
                        }
                    }
                    // The round passes only when no box was empty and no colour string contains
                    // "R=1", which is a red component of 1 in Xamarin's Color text.
                    if (!wordColors.Contains("R=1") && !vowelColors.Contains("R=1") && !isEntryEmpty)
                    {
                        double equationValue = GenerateMathsExpression.GetExpression(digitalNumbers, out string expression);

                        // Formatted by ToString, so a value of 12 must be typed as "12". "12.0"
                        // fails the string comparison in OnSubmitClicked.
                        eqResult = equationValue.ToString();
                        lbEquation.Text = expression;
                        // Hides Check so the same boxes cannot be scored again. OnNewWordClicked
                        // shows it again.
                        btnCheck.IsVisible = false;

                        stEqua.IsVisible = true;
                        DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg), "OK");
                        textBoxes.IsEnabled = false;
                        vowelBoxes.IsEnabled = false;
                    }
                    else
                    {
                        if (!isEntryEmpty)
                        {
                            DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
                        }
                    }
                }
            }
            catch (Exception)
            {
                DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
            }

        }
        /// <summary>
        /// Runs after a passed Check and compares the typed answer with eqResult. A correct answer
        /// awards points equal to the length of the stripped synonym.
        /// </summary>
        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (string.IsNullOrEmpty(etAns.Text))
                    {
                        await DisplayAlert("", "Please Enter the Value", "Ok");
                    }
                    else if (etAns.Text == eqResult)
                    {
                        etAns.TextColor = Color.Green;
                        etAns.BackgroundColor = Color.White;
                        btnNextRound.IsVisible = true;
                        btnSubmit.IsVisible = false;
                        // Set to 2 here. It goes back to 0 when a new word is loaded.
                        GlobalConstants.IsWordCompleted = 2;
                        // The points are the length of the synonym, as saved to the server and
                        // shown in the message.
                        GlobalConstants.Points += etSyn.Text.Length;

                        if (Application.Current.Properties.ContainsKey("Points"))
                        {
                            try
                            {
                                // A missing value converts to 0. Text that is not a number throws
                                // FormatException, and the stored points are then reset to "0".
                                int score = Convert.ToInt32(Application.Current.Properties["Points"] as string);
                                score += etSyn.Text.Length;

                                var emailId = Application.Current.Properties["Email"] as string;
                                // Next Round is unlocked before the server call. If that call
                                // throws, the outer catch tells the player, who can still move on.
                                canNavigate = true;
                                btnNextRound.Opacity = 1;
                                // The server gets the word's ID and level, the points as text and
                                // "true". The local "Points" is updated only if this call returns
                                // without throwing.
                                await Task.Run(() => MEWordBAL.UpdateGameSynonymPoints(emailId, words.WordID.ToString(), words.WordLevel, etSyn.Text.Trim().Length.ToString(), "true"));
                                Application.Current.Properties["Points"] = score.ToString();
                            }
                            catch (FormatException)
                            {
                                Application.Current.Properties["Points"] = "0";
                            }
                        }
                        else
                        {
                            Application.Current.Properties["Points"] = "0";
                        }
                        await DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg) + " you won " + etSyn.Text.Trim().Length.ToString() + " points", "Ok");

                    }
                    else
                    {
                        etAns.TextColor = Color.Red;
                        etAns.BackgroundColor = Color.White;
                        // Uses fixed numbers instead of the enum casts used elsewhere. The answer
                        // box turns red and the player can try again.
                        await DisplayAlert("", SFMessageGenerator.MessageGenerator(0, 4), "Ok");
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

        private void ShowAlphaHint_Tapped(object sender, EventArgs e)
        {
            Navigation.PushPopupAsync(new AlphabetReferencePage(), true);
        }
        /// <summary>
        /// Resets the page to the Submit stage and loads a new word from the server.
        /// </summary>
        private void OnNewWordClicked(object sender, EventArgs e)
        {
            try
            {
                stBox.Children.Clear();
                stBoxVowels.Children.Clear();

                btnCheck.IsVisible = true;
                stEqua.IsVisible = false;
                btnSubmit.IsVisible = true;
                // Next Round stays visible, but canNavigate false makes it show a prompt until the
                // next correct answer.
                btnNextRound.IsVisible = true;
                canNavigate = false;

                etAns.Text = String.Empty;
                etAns.TextColor = Color.Black;
                etAns.BackgroundColor = Color.White;
                etSyn.IsEnabled = true;
                GlobalConstants.IsWordCompleted = 0;

                words = null;
                // Not awaited. It clears the boxes and starts the fetch, while the lines below run
                // before the new word arrives.
                GenerateTheWordView();
                // Undoes the disabling done by a passed Check, on the layouts the fields now point
                // to.
                textBoxes.IsEnabled = true;
                vowelBoxes.IsEnabled = true;
            }
            catch (Exception)
            {
                DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
            }

        }

        private async void OnNextRoundClicked(object sender, EventArgs e)
        {
            if (words != null)
            {
                if (canNavigate)
                {
                    // Passes the same word model on to the antonym round.
                    await Navigation.PushAsync(new MEAntonymPage(words));
                }
                else
                {
                    await DisplayAlert("", "Please complete the synonym to enable next round", "OK");
                }
            }
            else
            {
                // Reached only when no word is loaded, and offers the same reload or home choice
                // as GenerateTheWordView.
                var reload = await Application.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel");
                if (reload)
                {
                    GenerateTheWordView();
                }
                else
                {
                    await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }
            }
        }

        #endregion

        #region User demand change operation Methods

        /// <summary>
        /// onBackButtonPressed
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's default back navigation, for example the Android
            // hardware back button.
            return true;
        }

        private async void OnHomeSelection(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MEHome_InstructionsPage());
        }

        #endregion

        #region ToolBar

        private async void Profile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MEUserProfile());
        }

        private void Points_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited, unlike the other toolbar actions.
            Navigation.PushAsync(new PointsPage());
        }

        private async void Settings_Clicked(object sender, EventArgs e)
        {
            var userResponse = await DisplayAlert("", "Changing level will loose word complete sequence, will you continue game", "Level settings", "Continue");
            // DisplayAlert returns true for the first button, "Level settings", which opens the
            // level popup. "Continue" does nothing.
            if (userResponse)
            {
                await Navigation.PushPopupAsync(new MEGameLevelPage(), true);
            }
        }

        private async void GameShow_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GameShowPage());
        } 
        #endregion
    }
}
