/*
 * Runs one antonym round of the word game. It shows a word, either passed in or fetched at random
 * from the server when none is given, along with its meaning and antonym hints, then checks the
 * player's antonym against the accepted list and builds letter and vowel boxes for it. A second
 * press of the same button checks the boxes; when none is marked red, their placeholder digits are
 * turned into an equation whose result the player must type. A correct result awards one point per
 * antonym letter, updates the server and the stored total, and only then unlocks the next round.
 * The fields words, textBoxes, vowelBoxes, eqResult and canNavigate carry this state between the
 * handlers, and OnNewWordClicked resets it.
 */
using ME.APP.Helper;
using static Constants;
using ME.APP.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ME.BusinessAccessLayer;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEAntonymPage : ContentPage
    {
        #region Globals

        /// <summary>
        /// The word being played; when it is null, GenerateTheWordView fetches a random word, and
        /// OnNewWordClicked sets it to null for that purpose.
        /// </summary>
        private WordsModel words;
        /// <summary>
        /// Global variable for obtaining the color codes of each text box in word
        /// </summary>
        private string wordColors;

        /// <summary>
        /// Global variable for obtaining the color codes of each text box in vowel
        /// </summary>
        private string vowelColors;

        /// <summary>
        /// Global object containing result of equation for cross-check
        /// </summary>
        private string eqResult;

        /// <summary>
        /// Checks if the process was completed
        /// </summary>
        private bool canNavigate;
        /// <summary>
        /// Inserts the digit associated with the text box
        /// </summary>
        private readonly List<double> digitalNumbers = new List<double>();

        /// <summary>
        /// Holds the Text box
        /// </summary>
        private WrapLayout textBoxes = new WrapLayout { };

        /// <summary>
        /// Holds the Vowel Text box
        /// </summary>
        private WrapLayout vowelBoxes = new WrapLayout { };

        #endregion Globals

        /// <summary>
        /// receivedModel may be null, in which case the word is fetched from the server instead of
        /// being shown directly.
        /// </summary>
        public MEAntonymPage(WordsModel receivedModel)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasBackButton(this, false);
                    words = receivedModel;
                    // GenerateTheWordView is async void, so the constructor does not wait for it,
                    // and the tap handlers below are attached while the word may still be loading.
                    GenerateTheWordView();
                    
          
            TapGestureRecognizer howToPlayTap = new TapGestureRecognizer();
            howToPlayTap.Tapped += showHowtoPlay_Tapped;
            stackHowToPlayHeading.GestureRecognizers.Add(howToPlayTap);
            TapGestureRecognizer alphaHintTap = new TapGestureRecognizer();
            alphaHintTap.Tapped += ShowAlphaHint_Tapped;
            imgAlphaHint.GestureRecognizers.Add(alphaHintTap);
            TapGestureRecognizer vowelHintTap = new TapGestureRecognizer();
            // The vowel hint image uses the same handler as the letter hint, so both open the same
            // alphabet reference popup.
            vowelHintTap.Tapped += ShowAlphaHint_Tapped;
            imgVowelHint.GestureRecognizers.Add(vowelHintTap);

        }
        private void showHowtoPlay_Tapped(object sender, EventArgs e)
        {
            // Each tap flips the how-to-play section, and the icon shows minus while it is open
            // and plus while it is closed.
            stackHowToPlay.IsVisible = !stackHowToPlay.IsVisible;
            if (stackHowToPlay.IsVisible)
            {
                // The scroll is not awaited; it brings the opened heading to the start of the
                // scroll view.
                wordslayout.ScrollToAsync(stackHowToPlayHeading, ScrollToPosition.Start, true);
                openingHowToPlay.Source = ImageSource.FromFile("minus");
            }
            else
            {
                openingHowToPlay.Source = ImageSource.FromFile("plus");
            }
        }
        #region GenerateWordView

        /// <summary>
        /// Loads the word and displays it with its meaning and hints
        /// </summary>

        private async void GenerateTheWordView()
        {
            try
            {
                // After a Check these fields point at stBox and stBoxVowels, so clearing them
                // empties the boxes on screen; before that they are empty layouts.
                textBoxes.Children.Clear();
                vowelBoxes.Children.Clear();
                // Resetting the text to "Submit" puts btnCheck_Clicked back in its first phase,
                // where the antonym is validated.
                btnCheck.Text = "Submit";
                stMainBox.IsVisible = false;
                etSyn.Text = "";
                etAns.Text = "";
                #region Connectivity Check

                if (CrossConnectivity.Current.IsConnected)
                {
                    #endregion Connectivity Check

                    #region Generate Word for Single Word

                   // Only a missing word triggers a fetch; a word passed to the constructor is
                   // shown without a server call.
                   if (words == null)
                    {
                        GlobalConstants.IsWordCompleted = 0;
                        await App.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                        // The server call runs on a worker thread while the loading popup is
                        // shown, and a null result is treated as a failed fetch.
                        string result = await Task.Run(() => MEWordBAL.GetRandomWord("", GlobalConstants.GameLevel, GlobalConstants.Variable_Email));
                        await PopupNavigation.PopAllAsync(true);
                        if (result != null)
                        {
                            words = JsonConvert.DeserializeObject<WordsModel>(result);
                        }
                        else
                        {
                            if (await App.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel"))
                            {
                                // Reloading calls this method again, and the return below ends the
                                // current call so the UI is never filled without a word.
                                GenerateTheWordView();
                            }
                            else
                            {
                                await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                            }
                            return;
                        }
                    }

                    #endregion Generate Word for Single Word

                    #region Assign UI

                    lblGeneratedWord.Text = words.Word.ToUpper();
                    lblWordMeaning.Text = $"Meaning : {words.Meaning}";
                    // The spaced list is assigned back to the model, so any later call sees the
                    // already spaced text.
                    words.AntonymsSuggestion = words.AntonymsSuggestion.Replace(",", ", ");
                    lbAntonynms.Text = "Hint : " + words.AntonymsSuggestion.Trim();
                    // Progress comes straight from the model, e.g. counts of 3 and 10 show "3 out
                    // of 10".
                    lblGameProgress.Text = $"{words.CompletedWordCount} out of {words.TotalWordCount}";

                    #endregion Assign UI
                }
                else
                {
                    await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }
            }
            catch (Exception ex)
            {
                // Closes the loading popup in case the failure happened while it was open; the two
                // alerts then show a general message and the exception text.
                await PopupNavigation.PopAllAsync(true);
                await DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
                await DisplayAlert("", ex.Message, "Cancel");
            }
        }

        #endregion GenerateWordView

        #region Check Result & Generate Equation

        /// <summary>
        /// display the text boxes automatically generated based on the matching
        /// of given word and the user entering the antonym
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event</param>

        private void btnCheck_Clicked(object sender, EventArgs e)
        {
            // The button works in two phases chosen by its text: "Submit" validates the antonym
            // and builds the boxes, then "Check" scores the filled boxes.
            try
            {
                // AntonymsCorrectAnswer is a comma-separated list; the entry must be one of its
                // antonyms, e.g. "HOT" from "HOT,WARM".
                string acceptedAntonyms = words.AntonymsCorrectAnswer.ToUpper();
                if (btnCheck.Text == "Submit")
                {
                    if (string.IsNullOrEmpty(etSyn.Text.Trim()))
                    {
                        DisplayAlert("", "Please enter any Antonym", "OK");
                    }
                    else if (!acceptedAntonyms.Split(',').Select(a => a.Trim()).Contains(etSyn.Text.ToUpper().Trim()))
                    {
                        // The match ignores case and surrounding spaces on both sides, e.g. " hot"
                        // matches the list "HOT, WARM" because every list item is trimmed too.
                        DisplayAlert("", "Please enter correct Antonym", "OK");
                    }
                    else
                    {
                        //To avoid non alphanumeric entry
                        etSyn.Text = Regex.Replace(etSyn.Text, @"[^\w\d]", "");
                        // Changing the text sends the next click to the checking phase.
                        btnCheck.Text = "Check";
                        stMainBox.IsVisible = true;

                        var antonym = etSyn.Text.ToUpper();
                        // The entry is locked so the antonym cannot change once its boxes exist;
                        // OnNewWordClicked enables it again.
                        etSyn.IsEnabled = false;
                        // GenerateTextbox replaces both fields with new layouts holding the letter
                        // boxes and the vowel boxes for the antonym.
                        MEGenerateTextboxHelper.GenerateTextbox(antonym, out textBoxes, out vowelBoxes);

                        // Iterates a copy of the children, because each view is being added to a
                        // layout on the page while the loop runs.
                        foreach (var view in textBoxes.Children.ToList())
                        {
                            stBox.Children.Add(view);
                        }

                        foreach (var view in vowelBoxes.Children.ToList())
                        {
                            stBoxVowels.Children.Add(view);
                        }
                        // From here on the fields refer to the on-screen layouts, which are also
                        // published through GlobalConstants; the Check phase and
                        // GenerateTheWordView both work on these same layouts.
                        GlobalConstants.textBoxes = stBox;
                        GlobalConstants.vowelBoxes = stBoxVowels;
                        textBoxes = GlobalConstants.textBoxes;
                        vowelBoxes = GlobalConstants.vowelBoxes;
                    }
                }
                else
                {
                    // Colors and digits are rebuilt from scratch on every Check, so earlier
                    // attempts leave nothing behind.
                    wordColors = vowelColors = "";
                    digitalNumbers.Clear();
                    bool isEntryEmpty = false;
                    // CheckingResult runs before the colors are read, so the colors collected
                    // below are the ones it leaves on the entries.
                    MEGenerateTextboxHelper.CheckingResult(textBoxes, vowelBoxes);
                    // Every child is cast to Entry; a child of another type would throw and end in
                    // the catch below.
                    foreach (Entry entry in textBoxes.Children)
                    {
                        wordColors += entry.TextColor + " ";
                        // The placeholder holds the digit for its box, so a placeholder that is
                        // not an integer throws and also ends in the catch.
                        digitalNumbers.Add(Convert.ToInt32(entry.Placeholder));

                        // The loop breaks at the first empty box, so digitalNumbers may be
                        // partial; it is only used when isEntryEmpty stays false.
                        if (string.IsNullOrEmpty(entry.Text) && !isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for letters", "Ok");
                            isEntryEmpty = true;
                            break;
                        }
                    }

                    // When a letter box was empty, this loop still runs over every vowel box but
                    // shows no second alert, since its condition needs isEntryEmpty to be false.
                    foreach (Entry vowelEntry in vowelBoxes.Children)
                    {
                        vowelColors += vowelEntry.TextColor + " ";
                        // Vowel digits follow letter digits, so the list order is every letter
                        // box, then every vowel box.
                        digitalNumbers.Add(Convert.ToInt32(vowelEntry.Placeholder));

                        if (string.IsNullOrEmpty(vowelEntry.Text) && !isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for vowels", "Ok");
                            isEntryEmpty = true;
                            break;
                        }
                    }

                    // A red entry's TextColor prints with "R=1", so any red box in either row
                    // blocks the equation; isEntryEmpty stops a second alert after the empty-field
                    // one.
                    if (!wordColors.Contains("R=1") && !vowelColors.Contains("R=1") && !isEntryEmpty)
                    {
                        // The equation is built from the collected digits, and its value is kept
                        // as text for the exact comparison in OnSubmitClicked.
                        double equationValue = GenerateMathsExpression.GetExpression(digitalNumbers, out string expression);

                        // Formatting follows the current culture, e.g. a value of 12 becomes "12",
                        // so an answer typed as "12.0" would not match.
                        eqResult = equationValue.ToString();
                        lbEquation.Text = expression;
                        btnCheck.IsVisible = false;
                        stEqua.IsVisible = true;
                        DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg), "Ok");

                        // Both rows are locked once solved; OnNewWordClicked enables them again.
                        textBoxes.IsEnabled = false;
                        vowelBoxes.IsEnabled = false;
                    }
                    else if (!isEntryEmpty)
                        DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
                }
            }
            catch (Exception)
            {
                // Any exception in either phase, including cast and number errors, shows this one
                // message.
                DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
            }
        }

        #endregion Check Result & Generate Equation

        #region Submit and navigate to next page

        /// <summary>
        /// Display alert based on the answer the user gives
        /// and navigates to respective page
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event</param>
        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            try
            {
                #region Connectivity Check
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The answer is compared as exact text with eqResult, so it must be typed as
                    // the equation value formats, with no spaces or extra digits.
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
                        // The session total rises by the antonym's letter count before the server
                        // call, e.g. "COLD" adds 4, whatever the outcome of the update.
                        GlobalConstants.Points += etSyn.Text.Length;
                        // Without a stored total, the local value is set to "0" and the server is
                        // not updated, and canNavigate stays false on that path.
                        if (App.Current.Properties.ContainsKey("Points"))
                        {
                            try
                            {
                                //get the points from current app session
                                int storedPoints = Convert.ToInt32(App.Current.Properties["Points"] as string);
                                // The email for this update is read from the app properties,
                                // whereas the word fetch and the status update use
                                // GlobalConstants.Variable_Email.
                                var email = App.Current.Properties["Email"] as string;

                                await App.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());
                                ///update word answers with points
                                await Task.Run(() => MEWordBAL.UpdateGameAntonymPoints(email, words.WordID.ToString(), words.WordLevel, etSyn.Text.Trim().Length.ToString(), "true"));
                                // The local total is written only after the server update returns,
                                // so a failed update leaves it as it was.
                                App.Current.Properties["Points"] = (storedPoints + etSyn.Text.Length).ToString();
                                // Only this path, after a successful server update, sets
                                // canNavigate, which OnNextRoundClicked requires before it opens
                                // the proverb page.
                                canNavigate = true;
                                btnNextRound.Opacity = 1;
                                await PopupNavigation.PopAllAsync(true);

                            }
                            catch (Exception ex)
                            {
                                // Runs even when the failure came from reading the stored total,
                                // which happens before the loading popup is pushed.
                                await PopupNavigation.PopAllAsync(true);
                                // A failed server update goes on to the outer catch, which tells the
                                // player; only a stored value that is not a number is reset.
                                if (!(ex is FormatException))
                                    throw;
                                // On this path canNavigate stays false, so the next round remains
                                // locked.
                                App.Current.Properties["Points"] = "0";
                            }
                        }
                        else
                        {
                            App.Current.Properties["Points"] = "0";
                        }

                        // The word's completed status is sent only when the shared flag holds 2;
                        // GenerateTheWordView resets the flag to 0 on each fetch.
                        if (GlobalConstants.IsWordCompleted == 2)
                        {
                            await Task.Run(() => MEWordBAL.UpdateWordStatus("", GlobalConstants.Variable_Email, words.WordID.ToString()));

                        }
                        // The points shown use the trimmed antonym length, which equals the amount
                        // awarded above because the entry was already stripped of non-word
                        // characters.
                        await DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg) + " you won " + etSyn.Text.Trim().Length + " points", "Ok");
                    }
                    else
                    {
                        // A wrong answer leaves the submit button visible, so the player can try
                        // again.
                        etAns.TextColor = Color.Red;
                        etAns.BackgroundColor = Color.White;
                        await DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
                    }
                }
                else
                {
                    await DisplayAlert("", "Please check your Internet Connectivity", "OK");
                }
                #endregion Connectivity Check
            }
            catch (Exception)
            {
                // A server failure rethrown from the points update ends here as well.
                await DisplayAlert("","Sorry! We are unable to connect the server at this moment (or) Please check your internet connection","Cancel");
            }
        }

        /// <summary>
        /// Home page navigation
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event</param>
        private async void OnHomeSelection(object sender, EventArgs e)
        {
            // Pushes home onto the navigation stack, unlike the modal push used when loading a
            // word fails.
            await Navigation.PushAsync(new MEHome_InstructionsPage());
        }


        private void ShowAlphaHint_Tapped(object sender, EventArgs e)
        {
            // Not awaited; the popup opens over the current page.
            Navigation.PushPopupAsync(new AlphabetReferencePage());
        }
        #endregion Submit and navigate to next page

        #region NewWord and NextRound


        /// <summary>
        /// Generate New word on clicking new word it the page
        /// </summary>
        private void OnNewWordClicked(object sender, EventArgs e)
        {
            // Returns the page to its first phase and makes GenerateTheWordView fetch a fresh
            // random word.
            try
            {
                ///clear all stack layouts
                stBox.Children.Clear();
                stBoxVowels.Children.Clear();
                btnCheck.IsVisible = true;
                stEqua.IsVisible = false;
                etAns.TextColor = Color.Black;
                etAns.BackgroundColor = Color.White;
                btnSubmit.IsVisible = true;
                etSyn.IsEnabled = true;
                etAns.Text = string.Empty;
                canNavigate = false;
                btnNextRound.IsVisible = true;
                // Clearing the model is what makes GenerateTheWordView fetch a new word instead of
                // redrawing the current one.
                words = null;
                GlobalConstants.IsWordCompleted = 0;
                // GenerateTheWordView is async void and returns at its first await, so the lines
                // after it run before the new word arrives.
                GenerateTheWordView();

                // After a Check these fields refer to stBox and stBoxVowels, so this enables the
                // rows that a solved round disabled.
                textBoxes.IsEnabled = true;
                vowelBoxes.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Shows the full exception text, including its stack trace.
                DisplayAlert("", ex.ToString(), "OK");
            }
        }

        /// <summary>
        /// Navigate to the next round page
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event</param>
        private async void OnNextRoundClicked(object sender, EventArgs e)
        {
            // A missing word means the fetch failed, so the player is offered a reload instead of
            // the next round.
            if (words?.Word != null)
            {
                // canNavigate is true only after a correct answer and a successful points update.
                if (canNavigate)
                    await Navigation.PushAsync(new MEProverbPage());
                else
                {
                    await DisplayAlert("", "Please complete the antonym to enable the next round", "OK");
                }
            }
            else
            {
                if (await App.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel"))
                {
                    GenerateTheWordView();
                }
                else
                {
                    await Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }
            }
        }

        #endregion NewWord and NextRound


        /// <summary>
        /// Method used to suppress the android back button
        /// </summary>
        /// <returns>bool</returns>
        protected override bool OnBackButtonPressed()
        {
            //need to disable back button
            return true;
        }
        private async void Profile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MEUserProfile());

        }
        private void Points_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PointsPage());
        }
        private async void Settings_Clicked(object sender, EventArgs e)
        {
            // The accept button opens the level settings popup; choosing "Continue" closes the
            // alert and keeps the current game.
            if (await DisplayAlert("", "Changing level will loose word complete sequence, will you continue game", "Level settings", "Continue"))
            {
                await Navigation.PushPopupAsync(new MEGameLevelPage());
            }

        }
        private async void GameShow_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GameShowPage());
        }

    }
}
