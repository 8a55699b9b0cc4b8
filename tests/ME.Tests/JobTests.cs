/*
 * Drives the app end to end through Play, a scripted phone that takes text commands such as tap,
 * type, answer, menu and pick, and checks the page title, the open alert, control text and the
 * saved App.Properties. Most tests begin from Play.SignedIn or a fresh SignUp email, so tests do
 * not share accounts, and several read the server back through the business-layer calls to confirm
 * what a step stored. Play.Start with a PropertiesPath restarts on the properties of a phone that
 * has quit, which is how persistence is tested. Unreachable runs its steps with the server out of
 * reach. The server collection keeps these tests from running in parallel with other tests in it.
 */
using System.Text.RegularExpressions;
using ME.BusinessAccessLayer;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;
using static ME.Tests.ServerTests;

namespace ME.Tests
{
    /// <summary>Each job of the app, played on the host's phone against the test server.</summary>
    [Collection("server")]
    public class JobTests
    {
        /// <summary>
        /// The alert expected whenever a server call fails under Unreachable, shared by the points
        /// and profile tests.
        /// </summary>
        const string ConnectionFailure = "Sorry! We are unable to connect the server at this moment (or) Please check your internet connection";

        [Fact]
        public async Task Start_OpensLoginWithoutASession_AndHomeWithTheSavedOne()
        {
            // The account is fresh, so the first start has no saved session and must show the
            // login page, MainPage.
            string email = await SignUp();
            var play = Play.Start();
            Assert.Equal("MainPage", play.Title);
            play.Do("type emailEntry " + email, "type Password " + Password, "tap LOGIN");
            Assert.Equal(Play.Home, play.Title);
            play.Phone.Quit();

            // Restarting on the same PropertiesPath after Quit must skip login, so the session
            // lives in the saved properties.
            Assert.Equal(Play.Home, Play.Start(play.PropertiesPath).Title);
        }

        [Fact]
        public async Task Start_OpensLoginWhenTheSavedTokenHasExpired()
        {
            var (play, _) = await Play.SignedIn();
            // An expiry of yesterday makes the saved token stale, so the restart below must open
            // login even though a token is still stored.
            play.Phone.App.Properties["TokenExpiryDate"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss");
            play.Phone.Quit();

            Assert.Equal("MainPage", Play.Start(play.PropertiesPath).Title);
        }

        [Fact]
        public async Task Login_ChecksTheInputAndThePassword_ThenOpensHome()
        {
            string email = await SignUp();
            // The checks run in order: empty email, malformed email, then a wrong password refused
            // by the server; each alert is answered before the next commands.
            var play = Play.Start().Do("tap LOGIN");
            Assert.Equal("Please enter Email Address", play.Alert);
            play.Do("answer OK", "type emailEntry not-an-email", "tap LOGIN");
            Assert.Equal("Please enter valid Email address", play.Alert);
            play.Do("answer OK", "type emailEntry " + email, "type Password Wr0ng!pass", "tap LOGIN");
            Assert.Equal("The user name or password is incorrect.", play.Alert);

            play.Do("answer Ok", "type Password " + Password, "tap LOGIN");
            Assert.Equal(Play.Home, play.Title);
            Assert.Equal(email, play.Phone.App.Properties["Email"]);
        }

        [Fact]
        public void SignUp_ChecksThePasswordRuleAndARegisteredEmail()
        {
            string email = NewEmail();
            // These steps are replayed twice: once to reach the password rule, and later to try
            // the same email again.
            string[] signUp = { "tap SIGN UP", "type Email " + email, "type Mobile Number 5550100", "type Password Abc1!x", "type Confirm Password Abc1!x" };
            // abc1!x differs from the accepted Abc1!x only by lacking an upper-case letter, and is
            // refused.
            var play = Play.Start().Do(signUp).Do("type Password abc1!x", "tap SIGN UP");
            Assert.StartsWith("Password must contain minimum 6 letters", play.Alert);

            play.Do("answer OK", "type Password Abc1!x", "tap SIGN UP");
            Assert.Equal("Registration completed Successfully", play.Alert);
            Assert.Equal(Play.Home, play.Title);

            // A new start replays the same sign-up, which the server now refuses because the email
            // exists.
            Assert.Equal("User already registered with given email address", Play.Start().Do(signUp).Do("tap SIGN UP").Alert);
        }

        [Fact]
        public async Task ForgotPassword_MailsANewPassword_AndLoginTellsItWasSent()
        {
            string email = await SignUp();
            // A fresh email that was never registered is refused first; the field named
            // mobileEntry takes the email here.
            var play = Play.Start().Do("tap Forgot Password?", "type mobileEntry " + NewEmail(), "tap SUBMIT");
            Assert.Equal("Email is not registered", play.Alert);

            // The new password is taken from text written to Console.Out during SUBMIT; Console is
            // process-wide, so the finally restores it even if the step throws.
            var mail = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(mail);
            try
            {
                play.Do("answer OK", "type mobileEntry " + email, "tap SUBMIT");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("MainPage", play.Title);
            Assert.Equal("Your new password sent to your Email ID", play.Alert);

            // Group 1 is the run of non-space characters after the phrase; with no match it is
            // empty and the login below fails.
            string password = Regex.Match(mail.ToString(), @"Your new password is (\S+)").Groups[1].Value;
            play.Do("answer OK", "type emailEntry " + email, "type Password " + password, "tap LOGIN");
            Assert.Equal(Play.Home, play.Title);
        }

        [Fact]
        public async Task GoogleAndFacebook_SignInOpensHome_AndCancelStaysOnLogin()
        {
            string google = NewEmail(), facebook = NewEmail();
            // Tapping the Google label opens a SIGN-IN screen; cancel must return to login with no
            // trace of it.
            var play = Play.Start().Do("tap lblGoogle");
            Assert.Contains("SIGN-IN: https://accounts.google.com/", play.Screen);
            play.Do("cancel");
            Assert.Equal("MainPage", play.Title);
            Assert.DoesNotContain("SIGN-IN", play.Screen);

            // signin completes the external login with the given email, for Google and Facebook
            // alike.
            Assert.Equal(Play.Home, play.Do("tap lblGoogle", "signin " + google).Title);
            Assert.Equal(Play.Home, Play.Start().Do("tap lblFacebook", "signin " + facebook).Title);
            // With the server unreachable, the Facebook sign-in must report the refused connection
            // and, once answered, leave login without the loading page still on screen.
            play = Play.Start().Unreachable(p => p.Do("tap lblFacebook", "signin " + NewEmail()));
            Assert.Contains("Connection refused", play.Alert);
            Assert.Equal("MainPage", play.Do("answer Ok").Title);
            Assert.DoesNotContain("MELoadingPage", play.Screen);
            // Each external sign-in must have registered its email on the server, so LoginExternal
            // returns an access token.
            foreach (string email in new[] { google, facebook })
                Assert.Contains("access_token", await AuthenticationBAL.LoginExternal(email));
        }

        [Fact]
        public async Task Home_ShowsSubscribeWhileUnpaid_SubscribeAnswersUnpaid_StartGameOpensWords()
        {
            var (play, _) = await Play.SignedIn();
            // An unpaid account sees the SUBSCRIBE button, and with no purchase answered the
            // payment is reported as failed.
            Assert.Equal("SUBSCRIBE", play.Text("btnSubscribe"));
            play.Do("tap SUBSCRIBE");
            Assert.Equal("Sorry! we are unable to process your payment", play.Alert);

            play.Do("answer Ok", "tap START GAME");
            Assert.Equal("WORDS", play.Title);
        }

        [Fact]
        public async Task Home_APaidSubscriptionIsRecordedAndHidesSubscribe()
        {
            var (play, email) = await Play.SignedIn();
            // Primes the billing plugin's next purchase with this product and token, so the
            // SUBSCRIBE tap succeeds.
            CrossInAppBilling.Current.AnswerNextPurchase(new InAppBillingPurchase { ProductId = "me_prime_1.2.6", PurchaseToken = "GPA.paid" });
            play.Do("tap SUBSCRIBE");
            Assert.Equal("You have successfully unlocked lifetime access", play.Alert);
            play.Do("answer OK");
            Assert.Equal("WORDS", play.Title);
            // The purchase token is stored on the server as the PaymentID.
            Assert.Contains("\"PaymentID\":\"GPA.paid\"", await UserSubscriptionDetails.GetUserSubscriptionDetails(email, await Token(email)));

            play.Phone.Quit();
            // After a restart the paid account has no btnSubscribe at all, so Text returns null.
            Assert.Null(Play.Start(play.PropertiesPath).Text("btnSubscribe"));
        }

        [Fact]
        public async Task Words_TheWordsNumbersMakeAnEquation_WhoseAnswerWinsPoints()
        {
            var (play, email) = await Play.SignedIn();
            play.Do("tap START GAME");
            // The generated word drives the rest of the test: Solve enters its numbers and answer,
            // and the points won equal its length.
            string word = play.Text("lblGeneratedWord");
            Assert.StartsWith("Meaning : ", play.Text("lblWordMeaning"));
            Assert.Equal("0 out of 4", play.Text("lblGameProgress"));
            play.Do("tap Next Round");
            // Next Round is refused while the word is unsolved.
            Assert.Equal("Please complete the word to enable next round", play.Alert);

            play.Do("answer OK").Solve(word);
            Assert.Equal($"Great! Your answer is right. you won {word.Length} Points", play.Alert);
            // The word's points reach the server as WordLevelNovicePoints.
            Assert.Equal(word.Length, (int)J(await MEWordBAL.GetGamePoints(email))["WordLevelNovicePoints"]);
            Assert.Equal("SYNONYMS", play.Do("answer Ok", "tap Next Round").Title);
        }

        [Fact]
        public async Task Words_NewWordHintHowToPlayAndToolbar()
        {
            var (play, _) = await Play.SignedIn();
            play.Do("tap START GAME", "tap imgAlphaHint");
            // The letter hint opens as a popup over WORDS, listing each letter with its number,
            // such as T = 20.
            Assert.Equal("AlphabetReferencePage (popup over WORDS)", play.Title);
            Assert.Contains("\"T = 20\"", play.Screen);
            Assert.Equal("WORDS", play.Do("tap CLOSE").Title);

            play.Do("tap HOW TO PLAY");
            Assert.Contains("Enter Answer in the ‘Value’ box.", play.Screen);
            // New Word must clear what was typed in the first box.
            play.Do("type stBox.1 9", "tap New Word");
            Assert.Equal("", play.Text("stBox.1"));
            Assert.Equal("PointsPage", play.Do("menu Points").Title);
        }

        [Fact]
        public async Task Words_AWrongNumberOrAnswerIsRefused()
        {
            var (play, email) = await Play.SignedIn();
            play.Do("tap START GAME");
            string word = play.Text("lblGeneratedWord");
            // Fill enters the word's numbers, then 0 overwrites the first one, so the check fails
            // and no equation is shown.
            play.Fill(word).Do("type stBox.1 0", "tap btnCheck");
            Assert.Equal("Oops! Something is wrong, please try again.", play.Alert);
            Assert.Null(play.Text("lbEquation"));

            // Check passes the number check this time, but an answer of 100000 is refused and no
            // points reach the server.
            play.Do("answer OK").Check(word);
            Assert.Equal("Oops! Something is wrong, please try again.", play.Do("type etAns 100000", "tap btnSubmit").Alert);
            Assert.Equal(0, (int)J(await MEWordBAL.GetGamePoints(email))["AllPoints"]);
        }

        [Fact]
        public async Task Rounds_AFailedPointsUpdateIsToldAndKeepsTheStoredPoints()
        {
            var (play, _) = await Play.SignedIn();
            play.Do("tap START GAME");
            string word = play.Text("lblGeneratedWord");
            // Solving while the server is unreachable reports the failure, yet Points still holds
            // the word's length.
            play.Unreachable(p => p.Solve(word));
            Assert.Equal(ConnectionFailure, play.Alert);
            Assert.Equal(word.Length.ToString(), play.Phone.App.Properties["Points"]);

            foreach (string hint in new[] { "lbSynonyms", "lbAntonynms" })
            {
                // Cancel dismisses the failure alert; the synonym and antonym hints then fail the
                // same way and leave Points unchanged.
                play.Do("answer Cancel", "tap Next Round").Unreachable(p => p.PlayHint(hint));
                Assert.Equal(ConnectionFailure, play.Alert);
                Assert.Equal(word.Length.ToString(), play.Phone.App.Properties["Points"]);
            }
            // The rounds still advance past each failure: WORDS to SYNONYMS to ANTONYMS.
            Assert.Equal("ANTONYMS", play.Title);
        }

        [Fact]
        public async Task Synonyms_ASynonymOfTheWordIsPlayedForPoints()
        {
            var (play, email) = await Play.SignedIn();
            play.ToSynonyms();
            Assert.Equal("Please enter any Synonym", play.Do("tap btnCheck").Alert);
            // The hint's first letter after the Hint prefix is not a synonym on its own and is
            // refused.
            string letter = play.Text("lbSynonyms").Substring("Hint : ".Length, 1);
            Assert.Equal("Please enter correct Synonym", play.Do("answer OK", "type etSyn " + letter, "tap btnCheck").Alert);

            // PlayHint returns the word it answered with, and its length is the points won.
            string synonym = play.Do("answer OK").PlayHint("lbSynonyms");
            Assert.Equal($"Great! Your answer is right. you won {synonym.Length} points", play.Alert);
            Assert.Equal(synonym.Length, (int)J(await MEWordBAL.GetGamePoints(email))["SynonymsLevelNovicePoints"]);
        }

        [Fact]
        public async Task Antonyms_AnAntonymCompletesTheWord()
        {
            var (play, email) = await Play.SignedIn();
            play.ToSynonyms();
            play.PlayHint("lbSynonyms");
            play.Do("answer ok", "tap Next Round");
            Assert.Equal("ANTONYMS", play.Title);
            // Takes the first comma-separated hint, trims trailing spaces and drops its last
            // character, so a hint of abcd, efg gives abc, an incomplete antonym.
            string fragment = play.Text("lbAntonynms").Substring("Hint : ".Length).Split(',')[0].TrimEnd()[..^1];
            Assert.Equal("Please enter correct Antonym", play.Do("type etSyn " + fragment, "tap btnCheck").Alert);

            string antonym = play.Do("answer OK").PlayHint("lbAntonynms");
            Assert.Equal($"Great! Your answer is right. you won {antonym.Length} points", play.Alert);
            var points = J(await MEWordBAL.GetGamePoints(email));
            // Finishing the antonym round completes the word, which is counted once in
            // AllCompletedWordsCount.
            Assert.Equal((1, antonym.Length), ((int)points["AllCompletedWordsCount"], (int)points["AntynonymsLevelNovicePoints"]));
            Assert.Equal("PROVERB", play.Do("answer Ok", "tap Next Round").Title);
        }

        [Fact]
        public async Task Proverb_TheCountThenTheOddOrEvenLettersArePlayed()
        {
            var (play, _) = await Play.SignedIn();
            play.ToSynonyms();
            play.PlayHint("lbSynonyms");
            play.Do("answer ok", "tap Next Round").PlayHint("lbAntonynms");
            play.Do("answer ok", "tap Next Round");
            // The proverb's letters without spaces or punctuation, upper-cased; a count one too
            // high is refused.
            string letters = Regex.Replace(play.Text("lbProverb"), @"[^\w]", "").ToUpperInvariant();
            Assert.Equal("Oops! Something is wrong, please try again.", play.Do($"type etCount {letters.Length + 1}", "tap Check Count").Alert);
            play.Do("answer OK");

            // A new proverb is played the same way after a solved one.
            foreach (string button in new[] { "New Proverb", "First Round" })
            {
                letters = Regex.Replace(play.Text("lbProverb"), @"[^\w]", "").ToUpperInvariant();
                play.Do($"type etCount {letters.Length}", "tap Check Count", "answer OK");
                // An even count picks indices 1, 3, 5… and an odd count picks 0, 2, 4…: ABCD gives
                // BD and ABCDE gives ACE.
                string picked = string.Concat(letters.Where((c, i) => i % 2 == (letters.Length % 2 == 0 ? 1 : 0)));
                // The letters are typed in lower case, so the check must accept them regardless of
                // case.
                play.Do("type etEvenOdd " + picked.ToLowerInvariant(), "tap btnCheck").Solve(picked);
                Assert.Equal($"Great! Your answer is right. you won {picked.Length} points", play.Alert);
                // After the first proverb, New Proverb deals another; after the second, First
                // Round returns to WORDS.
                play.Do("answer Ok", "tap " + button);
            }
            Assert.Equal("WORDS", play.Title);
        }

        [Fact]
        public async Task Points_ShowTheServersTotalsByRoundAndLevel()
        {
            var (play, email) = await Play.SignedIn();
            // Three points go to words and four to synonyms on the server, so the total shows 7
            // and the opening view shows the word points, 3.
            await MEWordBAL.UpdateGameWordPoints(email, "1", "A", "3", "true");
            await MEWordBAL.UpdateGameSynonymPoints(email, "5", "B", "4", "true");
            play.Do("menu Points");
            Assert.Equal(("7", "3"), (play.Text("lblTotalPoints"), play.Text("lblPointsValue")));
            // Picking SYNONYMS and then COMPETENT shows the synonym update: one completed word and
            // 4 points.
            play.Do("tap SYNONYMS", "tap COMPETENT");
            Assert.Equal(("COMPLETED WORDS : 1", "4"), (play.Text("lblCompletedWords"), play.Text("lblPointsValue")));

            Assert.Equal("Are you sure to redirect to Home", play.Do("tap Close").Alert);
            Assert.Equal(Play.Home, play.Do("answer Ok").Title);
        }

        [Fact]
        public async Task GameLevel_APickOnHomeOnlyStoresTheLevel()
        {
            var (play, _) = await Play.SignedIn();
            play.Do("menu Level");
            // The active level is read from the Novice button's image name on screen.
            Assert.Equal("novice_active", Regex.Match(play.Screen, "btnNovice Button image \"(.*)\"").Groups[1].Value);
            // On the Level page opened from Home, a pick returns straight to Home, and the next
            // game draws its word from that level's list.
            Assert.Equal(Play.Home, play.Do("tap btnExpert").Title);

            play.Do("tap START GAME");
            Assert.Contains(play.Text("lblGeneratedWord"), new[] { "ABUNDANT", "GENEROUS", "FRAGILE", "VACANT" });
        }

        [Fact]
        public async Task GameLevel_APickInARoundRestartsTheWordsAtThatLevel()
        {
            var (play, _) = await Play.SignedIn();
            // Opening Level during a round asks first; Continue stays in the round.
            play.Do("tap START GAME", "menu Level", "answer Continue");
            Assert.Equal("WORDS", play.Title);

            play.Do("menu Level", "answer Level settings", "tap btnCompetent");
            Assert.Equal("WORDS", play.Title);
            // Picking a level from a round restarts the words without stacking pages, leaving one
            // modal page.
            Assert.Single(play.Phone.ModalStack);
            Assert.Contains(play.Text("lblGeneratedWord"), new[] { "BRAVE", "ANCIENT", "BEGIN", "GENTLE" });
        }

        [Fact]
        public async Task Profile_IsReadAndUpdated()
        {
            var (play, email) = await Play.SignedIn();
            play.Do("menu Profile");
            Assert.Equal(email, play.Text("etEMail"));
            Assert.Equal("Please enter any field to update", play.Do("tap Update").Alert);

            // The filled fields stay after the failed update, so the retry below sends them
            // without retyping.
            play.Do("answer ok", "type etFirstName Kim", "type etLastName Lee", "pick pickerGender Female").Unreachable(p => p.Do("tap Update"));
            Assert.Equal(ConnectionFailure, play.Alert);

            play.Do("answer OK", "tap Update");
            Assert.Equal("User Profile updated successfully", play.Alert);
            // GetUserProfile is called with an empty first argument and the email.
            var profile = J(await UserProfileBAL.GetUserProfile("", email));
            Assert.Equal(("Kim", "Lee", "Female"), ((string)profile["FirstName"], (string)profile["LastName"], (string)profile["Gender"]));
        }

        [Fact]
        public async Task ChangePassword_ChecksTheFormAndTheOldPassword()
        {
            var (play, email) = await Play.SignedIn();
            play.Do("menu Profile", "menu Change Password", "tap Update");
            // Change Password reports form errors in messageLabel instead of an alert.
            Assert.Equal("Please enter Old Password", play.Text("messageLabel"));
            play.Do("type etOldPassword Wr0ng!pass", "type etNewPassword N3w!pass", "type etConfirmNewPassword N3w!pass", "tap Update");
            Assert.Equal("Old password is incorrect", play.Text("messageLabel"));

            // Only the old password is retyped; the new ones are still filled in.
            play.Do("type etOldPassword " + Password, "tap Update");
            Assert.Equal("You have Changed your password", play.Alert);
            // A token for the new password shows that the server changed it.
            Assert.NotNull(await Token(email, "N3w!pass"));
        }

        [Fact]
        public async Task GameShow_RegistersThenUpdatesTheProfile()
        {
            var (play, email) = await Play.SignedIn();
            play.Do("menu Game Show");
            Assert.Equal(email, play.Text("etEmail"));
            // The email is filled in from the account, and an empty form is refused at First Name.
            Assert.Equal("Please enter First Name", play.Do("tap Submit").Alert);

            play.Do("answer OK", "type etFirstName Sam", "type etLastName Lee", "type etMobile 5551234567", "pick pickGender Male",
                "pick pickGrade 4th", "type etAddress 1 Main St", "type etCity Pune", "type etCountry India", "type etPincode 411001", "tap Submit");
            Assert.Equal("Game show profile saved successfully", play.Alert);
            // A second submit on the same account updates the profile instead of saving a new one.
            Assert.Equal("Game show profile updated successfully", play.Do("answer OK", "type etCity Mumbai", "tap Submit").Alert);
            var profile = J(await UserProfileBAL.GetUserGameShowProfile("", email));
            // Gender is stored as a bool, and Male is read back as true.
            Assert.Equal(("Mumbai", true, "4th"), ((string)profile["City"], (bool)profile["Gender"], (string)profile["Grade"]));
        }

        [Fact]
        public async Task Logout_ForgetsTheSession()
        {
            var (play, _) = await Play.SignedIn();
            Assert.Equal("MainPage", play.Do("menu Logout").Title);
            // Logout removes Token from the properties, so a restart opens login again.
            Assert.False(play.Phone.App.Properties.ContainsKey("Token"));
            Assert.Equal("MainPage", Play.Start(play.PropertiesPath).Title);
        }

        [Fact]
        public async Task AboutUsAndTermsAndConditions_OpenFromHome()
        {
            var (play, _) = await Play.SignedIn();
            Assert.Equal("About Us", play.Do("menu About Us").Title);
            Assert.Equal(Play.Home, play.Do("back").Title);
            play.Do("menu Terms and Conditions");
            Assert.Equal("Terms and Conditions", play.Title);
            Assert.Contains("Math and English game is developed", play.Screen);
        }
    }
}
