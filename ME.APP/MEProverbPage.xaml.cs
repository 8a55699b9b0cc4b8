/*
 * Runs one round of a proverb puzzle. A random proverb is fetched and shown, and the player then
 * enters its letter count, then the letters at even or odd positions, then fills generated letter
 * and vowel boxes, and finally solves an equation built from those boxes for points.
 * GenerateTheWordView loads the proverb and derives proverbLetters and generatedWord, which
 * btnCheck_Clicked and OnSubmitClicked later compare against. btnCheck_Clicked uses the button's
 * own text as the stage marker, moving from "Check Count" to "Submit" to "Check", so those texts
 * must appear in that order. OnNewWordClicked resets the controls and loads another proverb; the
 * remaining handlers toggle help, cap input or navigate.
 */
using ME.APP.Helper;
using static Constants;
using ME.APP.Model;
using ME.BusinessAccessLayer;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ME.APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MEProverbPage : ContentPage
    {
        ProverbModel proverb;
        string wordColors;
        string vowelColors;
        /// <summary>
        /// Numbers read from each box's placeholder, letter boxes first and then vowel boxes, and
        /// passed to the equation builder. The list is rebuilt on every Check.
        /// </summary>
        List<double> digitalNumbers = new List<double>();
        /// <summary>
        /// Text form of the equation's value. OnSubmitClicked needs the typed answer to equal this
        /// string exactly.
        /// </summary>
        string eqResult;
        /// <summary>
        /// generatedWord is the upper-case target, set to either evenLetters or oddLetters.
        /// </summary>
        string evenLetters, oddLetters,generatedWord;
        /// <summary>
        /// The proverb with every non-word character removed. Its Length is the count the player
        /// must enter.
        /// </summary>
        string proverbLetters;
        /// <summary>
        /// Starts as an empty layout. After a correct Submit it refers to the on-page stBox, so
        /// later reads and enable toggles act on the visible boxes.
        /// </summary>
        WrapLayout textBoxes = new WrapLayout();
        WrapLayout vowelBoxes = new WrapLayout();

        bool canNavigate;

        public MEProverbPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, "");
            // The back button is hidden, and OnBackButtonPressed swallows hardware back, so the
            // player leaves only through the toolbar handlers.
            NavigationPage.SetHasBackButton(this, false);

            // GenerateTheWordView is async void and is not awaited, so the constructor returns at
            // its first await and the proverb arrives later.
            GenerateTheWordView();

            var howToPlayTap = new TapGestureRecognizer();
            howToPlayTap.Tapped += showHowtoPlay_Tapped;
            stackHowToPlayHeading.GestureRecognizers.Add(howToPlayTap);

            var alphaHintTap = new TapGestureRecognizer();
            alphaHintTap.Tapped += ShowAlphaHint_Tapped;
            imgAlphaHint.GestureRecognizers.Add(alphaHintTap);

            // Both hint images open the same alphabet reference popup.
            var vowelHintTap = new TapGestureRecognizer();
            vowelHintTap.Tapped += ShowAlphaHint_Tapped;
            imgVowelHint.GestureRecognizers.Add(vowelHintTap);
        }

        private void EtCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Caps the count at three characters, so the later Convert.ToInt32 sees at most 999
            // and cannot overflow. Setting Text raises TextChanged again, but the three-character
            // text passes through unchanged.
            if (e.NewTextValue.Length > 3)
            {
                etCount.Text = e.NewTextValue.Substring(0, 3);
            }
        }

        void showHowtoPlay_Tapped(object sender, EventArgs e)
        {
            stackHowToPlay.IsVisible = !stackHowToPlay.IsVisible;
            if (stackHowToPlay.IsVisible)
            {
                // The scroll is not awaited, so the icon swaps straight away.
                wordslayout.ScrollToAsync(stackHowToPlayHeading, ScrollToPosition.MakeVisible, true);
                openingHowToPlay.Source = ImageSource.FromFile("minus");
            }
            else
                openingHowToPlay.Source = ImageSource.FromFile("plus");
        }

        private async void GenerateTheWordView()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Clears per-round state before fetching, so a reload or new word keeps no
                    // letters or boxes from the last proverb. After a correct Submit textBoxes is
                    // stBox, so the clear below also empties the visible boxes.
                    generatedWord = "";
                    evenLetters = "";
                    oddLetters = "";
                    etCount.Text = "";
                    etCount.BackgroundColor = Color.Default;
                    btnCheck.Text = "Check Count";
                    etEvenOdd.IsVisible = false;
                    stMainBox.IsVisible = false;
                    textBoxes.Children.Clear();
                    vowelBoxes.Children.Clear();
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new MELoadingPage());

                    // The fetch runs on a worker thread while the loading popup shows. A null
                    // reply goes to the reload prompt, and a thrown error goes to the catch.
                    string response = await Task.Run(() => ProverbsBAL.GetRandomProverb(""));

                    if (response != null)
                    {
                        proverb = JsonConvert.DeserializeObject<ProverbModel>(response);
                        lbProverb.Text = proverb.Proverb;
                        // Removes each character that is not a word character, so spaces and
                        // punctuation go while letters, digits and underscores stay. Example:
                        // "Time flies!" becomes "Timeflies".
                        proverbLetters = Regex.Replace(proverb.Proverb, @"[^\w\d]", "");

                        if (proverbLetters.Contains(" "))
                        {
                            proverbLetters = proverbLetters.Replace(" ", "");
                        }

                        // counter starts at 1, so the first letter counts as odd. For "Timeflies"
                        // the odd positions give "TMFIS" and the even ones give "IELE". Nine
                        // letters is odd, so generatedWord becomes "TMFIS" and the expected count
                        // is 9.
                        int counter = 1;
                        foreach (var letter in proverbLetters)
                        {
                            if (counter % 2 == 0)
                            {
                                evenLetters = evenLetters + letter.ToString().ToUpper();
                            }
                            else
                            {
                                oddLetters = oddLetters + letter.ToString().ToUpper();
                            }
                            counter++;
                        }

                        // The proverb's length picks the target. An even count asks for the even
                        // letters and an odd count asks for the odd letters. The count the player
                        // must enter in etCount is this same proverbLetters.Length.
                        if (proverbLetters.Length % 2 == 0) 
                        {
                            generatedWord = evenLetters;
                            etEvenOdd.Placeholder = "Enter even letters in given Proverb";
                        }
                        else
                        {
                            generatedWord = oddLetters;
                            etEvenOdd.Placeholder = "Enter odd letters in given Proverb";
                        }

                        // The loading popup closes only after every field for the round is set.
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);

                        // Reload calls this method again without awaiting it. Cancel leaves for
                        // the instructions page as a modal.
                        var ans = await Application.Current.MainPage.DisplayAlert("", "Please Reload ", "Reload", "Cancel");
                        if (ans)
                        {
                            GenerateTheWordView();
                        }
                        else
                        {
                            await this.Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                        }
                    }
                }
                else
                {
                    // When offline, the page moves to the instructions page without showing an
                    // alert.
                    await this.Navigation.PushModalAsync(new NavigationPage(new MEHome_InstructionsPage()));
                }
            }
            catch (Exception)
            {
                // The catch also covers deserialization and UI errors. It pops the loading popup
                // after the alert is dismissed.
                await DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
            }
        }




        private void btnCheck_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (btnCheck.Text == "Check Count")
                {
                    if (!string.IsNullOrEmpty(etCount.Text.Trim()))
                    {
                        // Accepts digits only. Leading zeros are allowed, so "09" converts to 9.
                        if (!Regex.IsMatch(etCount.Text, @"^[0-9]+$") || etCount.Text.Contains("."))
                        {
                            etCount.Text = string.Empty;
                            DisplayAlert("", "Please enter numbers only", "Ok");
                        }
                        else if (proverbLetters.Length == Convert.ToInt32(etCount.Text))
                        {
                            etCount.TextColor = Color.Green;
                            etCount.BackgroundColor = Color.White;
                            etEvenOdd.IsVisible = true;
                            btnCheck.Text = "Submit";
                            etCount.IsEnabled = false; 
                            DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg), "OK");
                        }
                        else
                        {
                            etCount.TextColor = Color.Red;
                            etCount.BackgroundColor = Color.White;
                            DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
                        }
                    }
                    else
                    {
                        DisplayAlert("", "Please fill required details", "OK");
                    }
                }
                else if (btnCheck.Text == "Submit")
                {
                    if (!string.IsNullOrEmpty(etEvenOdd.Text))
                    {
                        // The typed letters are upper-cased before comparing because evenLetters
                        // and oddLetters were built upper-case. Any space or comma the player
                        // types makes the match fail.
                        if (generatedWord == etEvenOdd.Text.ToUpper())
                        {
                            etEvenOdd.TextColor = Color.Black;
                            etEvenOdd.BackgroundColor = Color.White;
                            stMainBox.IsVisible = true;
                            etEvenOdd.IsEnabled = false;
                            btnCheck.Text = "Check";
                            // The helper returns new layouts through out and replaces both fields.
                            // Their views are then moved into the page's stBox and stBoxVowels.
                            MEGenerateTextboxHelper.GenerateTextbox(generatedWord, out textBoxes, out vowelBoxes);
                            foreach (var view in textBoxes.Children.ToList())
                            {
                                stBox.Children.Add(view);                          
                            }
                            foreach (var view in vowelBoxes.Children.ToList())
                            {
                                stBoxVowels.Children.Add(view);                              
                            }
                            // From here the fields and GlobalConstants all point to the on-page
                            // layouts. The "Check" stage reads entries from them, and
                            // OnNewWordClicked toggles them.
                            GlobalConstants.textBoxes = stBox;
                            GlobalConstants.vowelBoxes = stBoxVowels;
                            textBoxes = GlobalConstants.textBoxes;
                            vowelBoxes = GlobalConstants.vowelBoxes;
                        }
                        else
                        {
                            etEvenOdd.TextColor = Color.Red;
                            etEvenOdd.BackgroundColor = Color.White;
                            DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
                        }
                    }
                    else
                    {
                        DisplayAlert("", "Please fill required details", "OK");
                    }
                }
                else
                {
                    // Each Check rebuilds the colors and numbers from scratch, so a retry after a
                    // wrong answer does not append to the last attempt.
                    wordColors = "";
                    vowelColors = "";
                    digitalNumbers.Clear();

                    bool isEntryEmpty = false;

                    // The colors read in the loops below are taken after this call.
                    MEGenerateTextboxHelper.CheckingResult(textBoxes, vowelBoxes); //validation

                    foreach (Entry et in textBoxes.Children)
                    {
                        // Color's text lists its channels, so the later search for "R=1" finds
                        // entries whose red channel is full, as Color.Red has.
                        wordColors = wordColors + et.TextColor + " ";

                        // Each placeholder must parse as an integer, or the call throws into the
                        // catch. Letter numbers are added before vowel numbers, which sets the
                        // order GetExpression receives.
                        digitalNumbers.Add(Convert.ToInt32(et.Placeholder));

                        // The loop stops at the first empty entry. digitalNumbers is then only
                        // partly filled, but it is not used because isEntryEmpty blocks the
                        // equation step.
                        if (string.IsNullOrEmpty(et.Text) && !isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for letters", "Ok");
                            isEntryEmpty = true;
                            break;
                        }
                    }

                    // If the letter loop already found an empty entry, isEntryEmpty is true and
                    // this loop runs through without alerting or breaking. Only one alert shows
                    // per Check.
                    foreach (Entry et in vowelBoxes.Children)
                    {
                        vowelColors = vowelColors + et.TextColor + " ";

                        digitalNumbers.Add(Convert.ToInt32(et.Placeholder));

                        if (string.IsNullOrEmpty(et.Text) && !isEntryEmpty)
                        {
                            DisplayAlert("", "Please fill all fields for vowels", "Ok");
                            isEntryEmpty = true;
                            break;
                        }
                    }

                    // The equation appears only when no entry in either group has a full red
                    // channel and none was empty.
                    if (!wordColors.Contains("R=1") && !vowelColors.Contains("R=1") && !isEntryEmpty)
                    {
                        // The expression is shown to the player, and its value is kept as text for
                        // OnSubmitClicked.
                        double equationValue = GenerateMathsExpression.GetExpression(digitalNumbers, out string expression);

                        eqResult = equationValue.ToString();
                        lbEquation.Text = expression;
                        btnCheck.IsVisible = false;
                        stEqua.IsVisible = true;
                        DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg), "Ok");
                        // Disabling the layouts freezes the boxes until OnNewWordClicked enables
                        // them again.
                        textBoxes.IsEnabled = false;
                        vowelBoxes.IsEnabled = false;
                    }
                    else if (!isEntryEmpty)
                    {
                        DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception here, including a placeholder that is not a number, shows this
                // message.
                DisplayAlert("", "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection", "Cancel");
            }

        }

        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // An empty answer returns early and changes no colors.
                    if (string.IsNullOrEmpty(etAns.Text))
                    {
                        await DisplayAlert("", "Please fill required details", "OK");
                        return;
                    }
                    // This is an exact string comparison against double.ToString. A value of 12.0
                    // must be typed as "12", and any added space makes the answer fail.
                    if (etAns.Text == eqResult)
                    {
                        etAns.TextColor = Color.Green;
                        etAns.BackgroundColor = Color.White;
                        btnSubmit.IsVisible = false;
                        btnNextRound.IsVisible = true;
                        // The points equal the length of the etEvenOdd text, which matched
                        // generatedWord at Submit. "TMFIS" earns 5.
                        GlobalConstants.Points += etEvenOdd.Text.Length;

                        if (Application.Current.Properties.ContainsKey("Points"))
                        {
                            try
                            {
                                // The stored total is kept as a string. A non-string value yields
                                // null from as, which converts to 0, so the total restarts at this
                                // round's points.
                                int storedPoints = Convert.ToInt32(Application.Current.Properties["Points"] as string);
                                var email = Application.Current.Properties["Email"];
                                Application.Current.Properties["Points"] = (storedPoints + etEvenOdd.Text.Length).ToString();
                            }
                            catch (Exception)
                            {
                                Application.Current.Properties["Points"] = "0";
                            }
                        }
                        else
                        {
                            // A missing key is set to "0" without adding this round's points. An
                            // unparsable value is also reset to "0" by the catch above.
                            Application.Current.Properties["Points"] = "0";

                        }

                        await DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Status, (int)ErrorMessages.AnswerRightMsg) + " you won " + etEvenOdd.Text.Length + " points", "Ok");
                    }
                    else
                    {
                        etAns.TextColor = Color.Red;
                        etAns.BackgroundColor = Color.White;

                        // Submit stays visible after a wrong answer, so the player can try again.
                        await DisplayAlert("", SFMessageGenerator.MessageGenerator((int)Tasks.Fail, (int)ErrorMessages.TryAgainMsg), "OK");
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
            Navigation.PushPopupAsync(new AlphabetReferencePage());
        }

        private void OnNewWordClicked(object sender, EventArgs e)
        {
            try
            {
                // Empties the on-page boxes and restores the controls that the three stages
                // locked, coloured or hid.
                stBox.Children.Clear();
                stBoxVowels.Children.Clear();
                btnCheck.IsVisible = true;
                stEqua.IsVisible = false;
                btnSubmit.IsVisible = true;
                etEvenOdd.Text = string.Empty;
                etAns.TextColor = Color.Black;
                etAns.BackgroundColor = Color.White;
                etCount.IsEnabled = true;
                etEvenOdd.IsEnabled = true;
                btnNextRound.IsVisible = true;
                etAns.Text = string.Empty;
                etCount.TextColor = Color.Black;
                etCount.BackgroundColor = Color.White;
                // GenerateTheWordView runs synchronously up to its first await, so its resets
                // happen before the lines below. These include setting the button text to "Check
                // Count" and hiding etEvenOdd and stMainBox.
                GenerateTheWordView();
                // textBoxes points to stBox after a successful Submit, so this re-enables the
                // boxes that were disabled once the equation appeared.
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
            await this.Navigation.PushAsync(new MEWordPage());
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so the page stays where it
            // is.
            return true;
        }

        private async void OnHomeSelection(object sender, EventArgs e)
        {
            // The toolbar Home pushes onto the navigation stack, whereas GenerateTheWordView opens
            // the instructions page as a modal.
            await this.Navigation.PushAsync(new MEHome_InstructionsPage());
        }

        private async void Profile_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new MEUserProfile());
        }

        private void Points_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PointsPage());
        }

        private void Settings_Clicked(object sender, EventArgs e)
        {
            // Game level settings open as a popup over this page rather than as a pushed page.
            Navigation.PushPopupAsync(new MEGameLevelPage());
        }

        private async void GameShow_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new GameShowPage());
        }
    }
}
