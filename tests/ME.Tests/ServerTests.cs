/*
 * Runs the business-access-layer calls against the web service and asserts the exact text or JSON
 * fields each one returns. The shared helpers give every test its own new account, signed up with
 * one fixed password, and fetch bearer tokens for it, so no test depends on another's data.
 * Membership in the "server" collection makes the fixture start the service and set its address
 * before the first call here. The first group covers calls that no screen makes; the second pins
 * down the server rules the app relies on: refused logins, bearer checks, word progress and when a
 * subscription appears.
 */
using System.Text.Json.Nodes;
using ME.BusinessAccessLayer;
using Xunit;

namespace ME.Tests
{
    /// <summary>The BAL's calls against the stand-in web service, and the server rules the app's jobs rest on.</summary>
    [Collection("server")]
    public class ServerTests
    {
        /// <summary>
        /// SignUp gives every account this password, Token uses it by default, and Play.SignedIn
        /// uses it to fetch the token it saves for the app's session.
        /// </summary>
        internal const string Password = "Passw0rd!";

        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, so each call yields an address
        /// no other account holds.
        /// </summary>
        internal static string NewEmail() => $"t{Guid.NewGuid():N}@test.com";
        internal static JsonNode J(string reply) => JsonNode.Parse(reply);

        internal static async Task<string> SignUp(string mobile = "5550100")
        {
            string email = NewEmail();
            // The reply must be this exact quoted message, so a failed sign-up stops the test here
            // rather than at a later, less clear assertion.
            Assert.Equal("\"User Profile Created Successfully\"", await AuthenticationBAL.SignUpUser(email, mobile, Password));
            return email;
        }

        /// <summary>
        /// When the grant is refused, the reply has no access_token and the string cast yields
        /// null; the NotNull checks below rely on that.
        /// </summary>
        internal static async Task<string> Token(string email, string password = Password) =>
            (string)J(await AuthenticationBAL.GetToken(email, password))["access_token"];

        // ---- (a) the BAL calls that no screen makes ----

        [Fact]
        public async Task LoginExternal_GivesATokenToExternalUsersOnly()
        {
            // This account is made only through the social-login call, with no password of its
            // own.
            string external = NewEmail();
            Assert.Equal("\"User Profile Created Successfully\"", await UserProfileBAL.SocialLoginPostMethod(external));
            var reply = J(await AuthenticationBAL.LoginExternal(external));
            Assert.Equal("bearer", (string)reply["token_type"]);
            Assert.Equal(external, (string)reply["userName"]);
            Assert.False(string.IsNullOrEmpty((string)reply["access_token"]));
            // The app signs social users in at /Token with the setting's password.
            Assert.NotNull(await Token(external, "SOCIAL_LOGIN_PASSWORD_PLACEHOLDER"));

            // An account made by SignUp has a password, and LoginExternal refuses it with
            // invalid_grant.
            Assert.Contains("\"invalid_grant\"", await AuthenticationBAL.LoginExternal(await SignUp()));
        }

        [Fact]
        public async Task AccountGetUserProfile_AnswersTheUsersProfile()
        {
            // A mobile number other than the default proves that the profile reads back the stored
            // value.
            string email = await SignUp("5550123");
            var profile = J(await AuthenticationBAL.GetUserProfile(await Token(email), email));
            Assert.Equal(email, (string)profile["Email"]);
            Assert.Equal("5550123", (string)profile["MobileNumber"]);
        }

        [Fact]
        public async Task RandomSynonymsAndAntonyms_GiveAWordOfTheLevel()
        {
            string token = await Token(await SignUp());
            // Both calls are awaited in array order before the loop starts, and the synonym and
            // antonym replies have the same shape.
            foreach (string reply in new[] { await MEWordBAL.GetRandomSynonyms(token, "B"), await MEWordBAL.GetRandomAntonyms(token, "B") })
            {
                var word = J(reply);
                Assert.Equal("B", (string)word["WordLevel"]);
                Assert.Matches("^[a-z]+(,[a-z]+)*$", (string)word["CorrectAnswer"]);
                Assert.Matches("^[a-z]+(,[a-z]+)*$", (string)word["AntonymsCorrectAnswer"]);
            }
            // No words exist for level "Z", so the service answers with a quoted message instead
            // of a word.
            Assert.Equal("\"Record not found\"", await MEWordBAL.GetRandomSynonyms(token, "Z"));
        }

        [Fact]
        public async Task Nnat_ListsThePapersAndTheirQuestions()
        {
            var papers = J(await NNATBAL.GetPracticePapers()).AsArray();
            Assert.Equal(2, papers.Count);
            foreach (var paper in papers)
            {
                var questions = J(await NNATBAL.GetQuestions((int)paper["ID"])).AsArray();
                // The count each paper advertises must match the number of questions the second
                // call returns.
                Assert.Equal((int)paper["QuestionCount"], questions.Count);
                // Every question's answer must appear, as text, among its own options.
                Assert.All(questions, q => Assert.Contains(q["Answer"].ToString(), q["Options"].AsArray().Select(o => o.ToString())));
            }
            Assert.Equal("\"Record not found\"", await NNATBAL.GetQuestions(999));
        }

        [Fact]
        public async Task UserPractice_IsKeptForAKnownUserAndPaper()
        {
            string email = await SignUp();
            // The second argument is the paper ID and the fourth is the email; success answers a
            // quoted string, but each failure answers an object with a Message.
            Assert.Equal("\"Practice details updated successfully\"", await UserPracticeBAL.UpdateUserPracticeDetails("true", "1", "false", email));
            Assert.Contains("\"Message\":\"Record not found\"", await UserPracticeBAL.UpdateUserPracticeDetails("true", "999", "false", email));
            Assert.Contains("\"Message\":\"User not found\"", await UserPracticeBAL.UpdateUserPracticeDetails("true", "1", "false", NewEmail()));
        }

        [Fact]
        public async Task PaymentRecords_AreInsertedUpdatedAndListed_WithoutASubscription()
        {
            string email = await SignUp();
            string token = await Token(email);
            var inserted = J(await UserSubscriptionPaymentBAL.InsertSubscriptionPaymentDetails(email, "5.99", "USD", "1", token));
            int id = (int)inserted["UserPurchaseID"];
            Assert.False((bool)inserted["IsPaymentCompleted"]);
            Assert.Equal(5.99m, (decimal)inserted["PaymentAmount"]);

            // Passing true here marks the same record as paid, keeping its UserPurchaseID.
            var updated = J(await UserSubscriptionPaymentBAL.UpdateSubscriptionPaymentDetails(
                id.ToString(), "user-1", "PAY-1", "", "5.99", "USD", "1", true, "", token));
            Assert.Equal(id, (int)updated["UserPurchaseID"]);
            Assert.True((bool)updated["IsPaymentCompleted"]);

            var records = J(await UserSubscriptionPaymentBAL.GetUserPaymentDetails(token, email)).AsArray();
            Assert.Equal("PAY-1", (string)Assert.Single(records)["PaymentID"]);
            // A paid record from these calls still creates no subscription, unlike the completed
            // update in Subscription_AppearsOnlyAfterACompletedPayment.
            Assert.Contains("No subscription found", await UserSubscriptionDetails.GetUserSubscriptionDetails(email, token));
        }

        [Fact]
        public async Task UserProfile_UpdateIsReadBack()
        {
            string email = await SignUp();
            // Empty strings go in the unused arguments, and the profile is read back with an empty
            // token.
            Assert.Equal("\"User Profile updated successfully\"", await UserProfileBAL.UpdateUserProfile(email, "", "Ann", "Lee", "Female", ""));
            var profile = J(await UserProfileBAL.GetUserProfile("", email));
            Assert.Equal(("Ann", "Lee", "Female"), ((string)profile["FirstName"], (string)profile["LastName"], (string)profile["Gender"]));
            Assert.Contains("User not found", await UserProfileBAL.UpdateUserProfile(NewEmail(), "", "A", "B", "Male", ""));
        }

        // ---- (b) the server's rules ----

        [Fact]
        public async Task Token_RefusesAWrongPasswordOrAnUnknownEmail()
        {
            string email = await SignUp();
            // A wrong password and an unknown email give the same reply, so the refusal does not
            // reveal whether the email is registered.
            const string refused = "{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}";
            Assert.Equal(refused, await AuthenticationBAL.GetToken(email, "Wr0ng!pass"));
            Assert.Equal(refused, await AuthenticationBAL.GetToken(NewEmail(), Password));

            var granted = J(await AuthenticationBAL.GetToken(email, Password));
            // The expiry is local time with no zone; a token granted at 10:00 must expire 14 days
            // later, between 09:59 and 10:01.
            var expires = DateTime.ParseExact((string)granted["expireDate"], "yyyy-MM-ddTHH:mm:ss", null);
            Assert.InRange(expires, DateTime.Now.AddDays(14).AddMinutes(-1), DateTime.Now.AddDays(14).AddMinutes(1));
        }

        [Fact]
        public async Task BearerEndpoints_RefuseAMissingOrWrongToken()
        {
            string email = await SignUp();
            const string denied = "{\"Message\":\"Authorization has been denied for this request.\"}";
            // Both an empty token and a malformed one must get the same denial from every bearer
            // endpoint.
            foreach (string token in new[] { "", "not-a-token" })
            {
                Assert.Equal(denied, await AuthenticationBAL.GetUserProfile(token, email));
                Assert.Equal(denied, await MEWordBAL.GetRandomSynonyms(token, "A"));
                Assert.Equal(denied, await MEWordBAL.GetRandomAntonyms(token, "A"));
                Assert.Equal(denied, await UserSubscriptionDetails.GetUserSubscriptionDetails(email, token));
                Assert.Equal(denied, await UserSubscriptionPaymentBAL.InsertSubscriptionPaymentDetails(email, "5.99", "USD", "1", token));
                Assert.Equal(denied, await AuthenticationBAL.ChangePassword(email, Password, "N3w!pass", "N3w!pass", token));
            }
            // Another user's valid token does not change this user's password either.
            Assert.Equal(denied, await AuthenticationBAL.ChangePassword(email, Password, "N3w!pass", "N3w!pass", await Token(await SignUp())));
            // The original password still earns a token, so none of the refused calls changed it.
            Assert.NotNull(await Token(email));
        }

        [Fact]
        public async Task RandomWord_SkipsCompletedWords_UntilNoneIsLeft()
        {
            string email = await SignUp();
            var completed = new HashSet<int>();
            // Level "A" holds four words for each new user; each call must return one not yet
            // completed, with CompletedWordCount equal to i, such as 2 on the third call.
            for (int i = 0; i < 4; i++)
            {
                var word = J(await MEWordBAL.GetRandomWord("", "A", email));
                int id = (int)word["WordID"];
                Assert.DoesNotContain(id, completed);
                Assert.Equal((i, 4), ((int)word["CompletedWordCount"], (int)word["TotalWordCount"]));
                Assert.Equal("\"Word status updated successfully\"", await MEWordBAL.UpdateWordStatus("", email, id.ToString()));
                completed.Add(id);
            }
            // Once all four words are marked done, no word is left and the service answers "Record
            // not found".
            Assert.Equal("\"Record not found\"", await MEWordBAL.GetRandomWord("", "A", email));
            Assert.Equal(4, (int)J(await MEWordBAL.GetGamePoints(email))["AllCompletedWordsCount"]);
        }

        [Fact]
        public async Task Subscription_AppearsOnlyAfterACompletedPayment()
        {
            string email = await SignUp();
            string token = await Token(email);
            Assert.Equal("{\"Message\":\"No subscription found\"}", await UserSubscriptionDetails.GetUserSubscriptionDetails(email, token));

            // The country "india" sets the currency to INR, and a new record starts unpaid.
            var record = J(await UserSubscriptionPaymentBAL.InsertUserSubscriptionDetails(email, "india"));
            Assert.Equal(("INR", false), ((string)record["CurrencyCode"], (bool)record["IsPaymentCompleted"]));
            int id = (int)record["UserPurchaseID"];

            // An update with false leaves the purchase unpaid, so the lookup still finds no
            // subscription.
            Assert.Equal("\"Payment Details Updated Successfully\"", await UserSubscriptionPaymentBAL.UpdateUserSubscriptionDetails(id, false, "GPA.0"));
            Assert.Contains("No subscription found", await UserSubscriptionDetails.GetUserSubscriptionDetails(email, token));

            Assert.Equal("\"Payment Details Updated Successfully\"", await UserSubscriptionPaymentBAL.UpdateUserSubscriptionDetails(id, true, "GPA.1"));
            var subscription = J(await UserSubscriptionDetails.GetUserSubscriptionDetails(email, token));
            Assert.Equal("GPA.1", (string)subscription["PaymentID"]);
            // A completed payment yields a subscription whose end date lies more than 99 years
            // ahead.
            Assert.True((DateTime)subscription["EndDate"] > DateTime.Now.AddYears(99));
        }
    }
}
