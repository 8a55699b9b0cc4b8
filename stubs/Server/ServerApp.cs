// Stand-in (replacement) for the app's web service: every endpoint the BAL calls, state in memory, words from data.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ME.Server;

public static class ServerApp
{
    const string PasswordRuleText = "Password must have at least 6 characters, an upper-case and a lower-case letter, a digit and a special character.";
    static readonly Regex EmailRule = new(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
    static readonly Regex PasswordRule = new(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[#?!@$%^&*\-]).{6,}$");
    static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly Dictionary<string, string> LevelNames = new() { ["A"] = "Novice", ["B"] = "Competent", ["C"] = "Expert" };

    /// <summary>Builds the app with all endpoints and reads data.json; does not start it.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        Map(app, new Store { Data = data });
        return app;
    }

    // ---- replies, as an ASP.NET Web API 2 service writes them ----
    static IResult Reply(object value, int status = 200) =>
        Results.Text(JsonSerializer.Serialize(value, value.GetType(), Json), "application/json; charset=utf-8", null, status);
    static IResult Error(string message, int status = 400) => Reply(new { Message = message }, status);
    static IResult Denied() => Error("Authorization has been denied for this request.", 401);
    static IResult InvalidGrant() => Reply(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, 400);
    static IResult ModelError(string message) => Reply(new { Message = "The request is invalid.", ModelState = new Dictionary<string, string[]> { [""] = new[] { message } } }, 400);

    static string Q(this HttpRequest r, string key) => r.Query[key].ToString().Trim();
    static string V(this IFormCollection f, string key) => f[key].ToString().Trim();
    static async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
    static bool True(string s) => bool.TryParse(s, out var b) && b;
    static int Int(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i
        : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)Math.Round(d) : 0;
    static decimal Dec(string s) => decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;
    static DateTime Now() { var n = DateTime.Now; return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second); }
    static DateTime Date(string s) =>
        DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : Now();
    static string Level(string s) => s.Trim().ToUpperInvariant() switch
    {
        "A" or "NOVICE" => "A", "B" or "COMPETENT" => "B", "C" or "EXPERT" => "C", _ => null
    };

    static object TokenReply(Store s, string email)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        var expires = Now().AddDays(14);
        s.Tokens[token] = new Token(email, expires);
        return new
        {
            access_token = token, token_type = "bearer", expires_in = 14 * 24 * 3600 - 1, userName = email,
            expireDate = expires.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
        };
    }

    /// <summary>The e-mail of a valid bearer token, or null when it is missing, unknown or expired.</summary>
    static string Bearer(Store s, HttpRequest r)
    {
        var h = r.Headers.Authorization.ToString();
        if (!h.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        return s.Tokens.TryGetValue(h[7..].Trim(), out var t) && t.Expires > DateTime.Now ? t.Email : null;
    }

    static object WordReply(WordItem w, bool withCounts, int completed = 0, int total = 0)
    {
        string syn = string.Join(",", w.Synonyms), ant = string.Join(",", w.Antonyms);
        return withCounts
            ? new { w.WordID, w.Word, w.Meaning, w.WordLevel, Suggestion = syn, CorrectAnswer = syn, AntonymsSuggestion = ant, AntonymsCorrectAnswer = ant, CompletedWordCount = completed, TotalWordCount = total }
            : new { w.WordID, w.Word, w.Meaning, w.WordLevel, Suggestion = syn, CorrectAnswer = syn, AntonymsSuggestion = ant, AntonymsCorrectAnswer = ant };
    }

    static object Profile(User u) => new { u.Email, u.MobileNumber, u.FirstName, u.LastName, u.Gender };

    static string NewPassword()
    {
        const string lower = "abcdefghijkmnpqrstuvwxyz", upper = "ABCDEFGHJKLMNPQRSTUVWXYZ", digits = "23456789", special = "#?!@$%^&*-";
        var all = lower + upper + digits + special;
        var chars = new List<char> { Pick(lower), Pick(upper), Pick(digits), Pick(special) };
        while (chars.Count < 10) chars.Add(Pick(all));
        return new string(chars.OrderBy(_ => RandomNumberGenerator.GetInt32(1000)).ToArray());
        static char Pick(string set) => set[RandomNumberGenerator.GetInt32(set.Length)];
    }

    static void Map(WebApplication app, Store s)
    {
        // ---- account ----
        app.MapPost("/Token", async (HttpRequest r) =>
        {
            var f = await Form(r);
            lock (s)
            {
                if (f.V("grant_type") != "password") return Reply(new { error = "unsupported_grant_type" }, 400);
                return s.Users.TryGetValue(f.V("username"), out var u) && u.Password == f["password"].ToString()
                    ? Reply(TokenReply(s, u.Email)) : InvalidGrant();
            }
        });

        app.MapPost("/api/Account/AddUserProfile", async (HttpRequest r) =>
        {
            var f = await Form(r);
            string email = f.V("Email"), password = f["Password"].ToString();
            lock (s)
            {
                if (!EmailRule.IsMatch(email) || !PasswordRule.IsMatch(password) || password != f["ConfirmPassword"].ToString())
                    return Reply("Please enter valid details");
                if (s.Users.ContainsKey(email)) return Reply("User already exists");
                s.Users[email] = new User { Email = email, MobileNumber = f.V("MobileNumber"), Password = password };
                return Reply("User Profile Created Successfully");
            }
        });

        app.MapPost("/api/Account/RegisterExternal", async (HttpRequest r) =>
        {
            var email = (await Form(r)).V("Email");
            lock (s)
            {
                if (!EmailRule.IsMatch(email)) return Reply("Please enter valid details");
                if (s.Users.ContainsKey(email)) return Reply("User already exists");
                s.Users[email] = new User { Email = email, Password = s.Data.ExternalLoginPassword, External = true };
                return Reply("User Profile Created Successfully");
            }
        });

        app.MapPost("/api/Account/ForgotUserPassword", async (HttpRequest r) =>
        {
            var email = (await Form(r)).V("Email");
            lock (s)
            {
                if (!s.Users.TryGetValue(email, out var u)) return Error("Email is not registered");
                u.Password = NewPassword();
                Console.WriteLine($"MAIL to: {u.Email}\nMAIL subject: Math and English - your new password\nMAIL body: Your new password is {u.Password}");
                Console.Out.Flush();
                return Reply("Password reset successfully. The new password is sent to your email");
            }
        });

        app.MapPost("/api/Account/ChangePassword", async (HttpRequest r) =>
        {
            var f = await Form(r);
            lock (s)
            {
                var tokenEmail = Bearer(s, r);
                if (tokenEmail == null || !s.Users.TryGetValue(f.V("Email"), out var u) || !string.Equals(u.Email, tokenEmail, StringComparison.OrdinalIgnoreCase))
                    return Denied();
                string newPassword = f["NewPassword"].ToString();
                if (newPassword != f["ConfirmPassword"].ToString()) return ModelError("The new password and confirmation password do not match.");
                if (u.Password != f["OldPassword"].ToString()) return ModelError("Incorrect password.");
                if (!PasswordRule.IsMatch(newPassword)) return ModelError(PasswordRuleText);
                u.Password = newPassword;
                return Results.Ok();
            }
        });

        app.MapGet("/api/Account/GetUserProfile", (HttpRequest r) =>
        {
            lock (s)
            {
                if (Bearer(s, r) == null) return Denied();
                return s.Users.TryGetValue(r.Q("email"), out var u) ? Reply(Profile(u)) : Error("User not found");
            }
        });

        app.MapPost("/api/Account/LoginExternal", async (HttpRequest r) =>
        {
            var email = (await Form(r)).V("Email");
            lock (s) return s.Users.TryGetValue(email, out var u) && u.External ? Reply(TokenReply(s, u.Email)) : InvalidGrant();
        });

        // ---- words and points ----
        app.MapGet("/api/MEWords/GetRandomWordWithLevelAndUser", (HttpRequest r) =>
        {
            var level = Level(r.Q("level"));
            lock (s)
            {
                var words = s.Data.Words.Where(w => w.WordLevel == level).ToList();
                s.Users.TryGetValue(r.Q("email"), out var u);
                bool Done(WordItem w) => u != null && u.Words.TryGetValue(w.WordID, out var p) && p.IsCompleted;
                var left = words.Where(w => !Done(w)).ToList();
                if (left.Count == 0) return Reply("Record not found");
                var word = left[Random.Shared.Next(left.Count)];
                return Reply(WordReply(word, true, words.Count(Done), words.Count));
            }
        });

        IResult RandomWordOfLevel(HttpRequest r)
        {
            var level = Level(r.Q("level"));
            lock (s)
            {
                if (Bearer(s, r) == null) return Denied();
                var words = s.Data.Words.Where(w => w.WordLevel == level).ToList();
                return words.Count == 0 ? Reply("Record not found") : Reply(WordReply(words[Random.Shared.Next(words.Count)], false));
            }
        }
        app.MapGet("/api/MEWords/GetRandomWordWithSynonymsWithLevel", RandomWordOfLevel);
        app.MapGet("/api/MEWords/GetRandomWordWithAntonymsWithLevel", RandomWordOfLevel);

        app.MapPost("/api/MEWords/AddUpdateUserPointsByWord", async (HttpRequest r) =>
        {
            var f = await Form(r);
            lock (s)
            {
                if (!s.Users.TryGetValue(f.V("Email"), out var u)) return Error("User not found");
                var word = s.Data.Words.FirstOrDefault(w => w.WordID == Int(f.V("WordID")));
                if (word == null) return Error("Record not found");
                if (!u.Words.TryGetValue(word.WordID, out var p)) u.Words[word.WordID] = p = new Progress();
                if (f.ContainsKey("WordPoins")) { p.WordPoints = Int(f.V("WordPoins")); p.IsWordCompleted = True(f.V("IsWordCompleted")); }
                if (f.ContainsKey("SynonymPoints")) { p.SynonymPoints = Int(f.V("SynonymPoints")); p.IsSynonymCompleted = True(f.V("IsSynonymCompleted")); }
                if (f.ContainsKey("AntnonymPoints")) { p.AntonymPoints = Int(f.V("AntnonymPoints")); p.IsAntonymCompleted = True(f.V("IsAntnonymCompleted")); }
                return Reply("Points updated successfully");
            }
        });

        app.MapGet("/api/MEWords/UpdateUserWordCompleteStatus", (HttpRequest r) =>
        {
            lock (s)
            {
                if (!s.Users.TryGetValue(r.Q("email"), out var u)) return Error("User not found");
                var word = s.Data.Words.FirstOrDefault(w => w.WordID == Int(r.Q("wordID")));
                if (word == null) return Error("Record not found");
                if (!u.Words.TryGetValue(word.WordID, out var p)) u.Words[word.WordID] = p = new Progress();
                p.IsCompleted = true;
                return Reply("Word status updated successfully");
            }
        });

        app.MapGet("/api/MEWords/GetUserAllPoints", (HttpRequest r) =>
        {
            lock (s)
            {
                if (!s.Users.TryGetValue(r.Q("email"), out var u)) return Error("User not found");
                var rows = u.Words.Select(kv => (Level: s.Data.Words.First(w => w.WordID == kv.Key).WordLevel, P: kv.Value)).ToList();
                var totals = new Dictionary<string, object>
                {
                    ["AllPoints"] = rows.Sum(x => x.P.WordPoints + x.P.SynonymPoints + x.P.AntonymPoints),
                    ["AllCompletedWordsCount"] = rows.Count(x => x.P.IsCompleted),
                };
                foreach (var (round, done, points) in new (string, Func<Progress, bool>, Func<Progress, int>)[]
                {
                    ("Word", p => p.IsWordCompleted, p => p.WordPoints),
                    ("Synonyms", p => p.IsSynonymCompleted, p => p.SynonymPoints),
                    ("Antynonyms", p => p.IsAntonymCompleted, p => p.AntonymPoints),
                })
                    foreach (var (level, name) in LevelNames)
                    {
                        totals[$"{round}Level{name}CompletedCount"] = rows.Count(x => x.Level == level && done(x.P));
                        totals[$"{round}Level{name}Points"] = rows.Where(x => x.Level == level).Sum(x => points(x.P));
                    }
                return Reply(totals);
            }
        });

        // ---- proverbs and NNAT practice ----
        app.MapGet("/api/MEProverbs/GetRandomProverb", () =>
        {
            var p = s.Data.Proverbs[Random.Shared.Next(s.Data.Proverbs.Count)];
            return Reply(new { p.ProverbID, p.Proverb });
        });

        app.MapGet("/api/NNATPractice/GetNNATPracticeList", () =>
            Reply(s.Data.Practices.Select(p => new { p.ID, p.Title, QuestionCount = p.Questions.Count }).ToList()));

        app.MapGet("/api/NNATPractice/GetNNATPracticeListQuestionByID", (HttpRequest r) =>
        {
            var paper = s.Data.Practices.FirstOrDefault(p => p.ID == Int(r.Q("id")));
            return paper == null ? Reply("Record not found") : Reply(paper.Questions);
        });

        app.MapPost("/api/MEUserPractices/UpdateUserPracticeDetails", async (HttpRequest r) =>
        {
            var f = await Form(r);
            lock (s)
            {
                if (!s.Users.TryGetValue(f.V("email"), out var u)) return Error("User not found");
                var paper = s.Data.Practices.FirstOrDefault(p => p.ID == Int(f.V("id")));
                if (paper == null) return Error("Record not found");
                u.Practices[paper.ID] = (True(f.V("isStarted")), True(f.V("isCompleted")));
                return Reply("Practice details updated successfully");
            }
        });

        // ---- user profile ----
        app.MapGet("/api/UserProfile/GetUserProfile", (HttpRequest r) =>
        {
            lock (s) return s.Users.TryGetValue(r.Q("email"), out var u) ? Reply(Profile(u)) : Error("User not found");
        });

        IResult UpdateProfile(string email, string firstName, string lastName, string gender)
        {
            lock (s)
            {
                if (!s.Users.TryGetValue(email, out var u)) return Error("User not found");
                (u.FirstName, u.LastName, u.Gender) = (firstName, lastName, gender);
                return Reply("User Profile updated successfully");
            }
        }
        app.MapGet("/api/UserProfile/UpdateProfile", (HttpRequest r) =>
            UpdateProfile(r.Q("email"), r.Q("firstName"), r.Q("lastName"), r.Q("gender")));
        app.MapPost("/api/UserProfile/UpdateUserProfileDetails", async (HttpRequest r) =>
        {
            var f = await Form(r);
            return UpdateProfile(f.V("Email"), f.V("FirstName"), f.V("LastName"), f.V("Gender"));
        });

        // ---- game show ----
        app.MapGet("/api/MEGameShow/GetGameShowUserProfile", (HttpRequest r) =>
        {
            var email = r.Q("email");
            lock (s)
            {
                var g = s.GameShows.LastOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
                return g == null ? Reply("Record not found") : Reply(g);
            }
        });

        app.MapPost("/api/MEGameShow/AddUpdateGameShowProfile", async (HttpRequest r) =>
        {
            var f = await Form(r);
            var id = f.V("GameShowProfileID");
            lock (s)
            {
                GameShow g;
                bool insert = id == "" || id == "0";
                if (insert) s.GameShows.Add(g = new GameShow { GameShowProfileID = s.GameShows.Count + 1 });
                else if ((g = s.GameShows.FirstOrDefault(x => x.GameShowProfileID.ToString(CultureInfo.InvariantCulture) == id)) == null)
                    return Error("Record not found");
                g.FirstName = f.V("FirstName"); g.LastName = f.V("LastName"); g.Email = f.V("Email"); g.PhoneNumber = f.V("PhoneNumber");
                g.Gender = True(f.V("Gender")); g.Grade = f.V("Grade"); g.AddressLineOne = f.V("AddressLineOne"); g.City = f.V("City");
                g.Country = f.V("Country"); g.Pincode = f.V("Pincode"); g.Latitude = f.V("Latitude"); g.Longitude = f.V("Longitude");
                return Reply(insert ? "Game show profile saved successfully" : "Game show profile updated successfully");
            }
        });

        // ---- subscriptions and payments ----
        app.MapGet("/api/MEUserSubscriptions/GetUserSubscriptionDetails", (HttpRequest r) =>
        {
            lock (s)
            {
                if (Bearer(s, r) == null) return Denied();
                return s.Subscriptions.TryGetValue(r.Q("email"), out var sub) ? Reply(sub) : Error("No subscription found");
            }
        });

        app.MapGet("/api/MEUserSubscriptionPayments/AddPaymentDetails", (HttpRequest r) =>
        {
            var country = r.Q("country");
            lock (s)
            {
                if (!s.Users.TryGetValue(r.Q("email"), out var u)) return Error("User not found");
                bool india = country.Equals("india", StringComparison.OrdinalIgnoreCase);
                var p = new Payment
                {
                    UserPurchaseID = s.Payments.Count + 1, Email = u.Email, Country = country, PaymentAmount = india ? 499.00m : 5.99m,
                    CurrencyCode = india ? "INR" : "USD", PaymentDate = Now(), PaymentUpdatedDate = Now()
                };
                s.Payments.Add(p);
                return Reply(p);
            }
        });

        app.MapGet("/api/MEUserSubscriptionPayments/UpdatePaymentDetails", (HttpRequest r) =>
        {
            lock (s)
            {
                var p = s.Payments.FirstOrDefault(x => x.UserPurchaseID == Int(r.Q("userPurchaseID")));
                if (p == null) return Error("Record not found");
                (p.PaymentID, p.IsPaymentCompleted, p.PaymentUpdatedDate) = (r.Q("paymentID"), True(r.Q("isPayComp")), Now());
                if (p.IsPaymentCompleted)
                    s.Subscriptions[p.Email] = new Subscription { Email = p.Email, StartDate = Now(), EndDate = Now().AddYears(100), PaymentID = p.PaymentID };
                return Reply("Payment Details Updated Successfully");
            }
        });

        app.MapPost("/api/MEUserSubscriptionPayments/AddUpdatePaymentDetails", async (HttpRequest r) =>
        {
            var f = await Form(r);
            lock (s)
            {
                if (Bearer(s, r) == null) return Denied();
                Payment p;
                if (f.V("UserPurchaseID") == "")
                {
                    if (!s.Users.TryGetValue(f.V("Email"), out var u)) return Error("User not found");
                    s.Payments.Add(p = new Payment { UserPurchaseID = s.Payments.Count + 1, Email = u.Email });
                }
                else if ((p = s.Payments.FirstOrDefault(x => x.UserPurchaseID == Int(f.V("UserPurchaseID")))) == null)
                    return Error("Record not found");
                if (f.ContainsKey("PaymentID")) p.PaymentID = f.V("PaymentID");
                p.PaymentDate = Date(f.V("PaymentDate"));
                p.PaymentAmount = Dec(f.V("PaymentAmount"));
                p.CurrencyCode = f.V("CurrencyCode");
                p.CurrencyRate = Dec(f.V("CurrencyRate"));
                p.IsPaymentCompleted = True(f.V("IsPaymentCompleted"));
                p.PaymentUpdatedDate = Date(f.V("PaymentUpdatedDate"));
                return Reply(p);
            }
        });

        app.MapGet("/api/MEUserSubscriptionPayments/GetPaymentDetailByEmail", (HttpRequest r) =>
        {
            var email = r.Q("email");
            lock (s) return Reply(s.Payments.Where(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase)).ToList());
        });
    }

    // ---- data file and in-memory state ----
    sealed class Data
    {
        public string ExternalLoginPassword { get; set; }
        public List<WordItem> Words { get; set; }
        public List<ProverbItem> Proverbs { get; set; }
        public List<Practice> Practices { get; set; }
    }
    sealed class WordItem
    {
        public int WordID { get; set; }
        public string Word { get; set; }
        public string Meaning { get; set; }
        public string WordLevel { get; set; }
        public List<string> Synonyms { get; set; }
        public List<string> Antonyms { get; set; }
    }
    sealed class ProverbItem { public int ProverbID { get; set; } public string Proverb { get; set; } }
    sealed class Practice
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public List<QuestionItem> Questions { get; set; }
    }
    sealed class QuestionItem
    {
        public int QuestionID { get; set; }
        public string Question { get; set; }
        public List<string> Options { get; set; }
        public string Answer { get; set; }
    }

    sealed class Store
    {
        public Data Data;
        public readonly Dictionary<string, User> Users = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Token> Tokens = new();
        public readonly List<GameShow> GameShows = new();
        public readonly List<Payment> Payments = new();
        public readonly Dictionary<string, Subscription> Subscriptions = new(StringComparer.OrdinalIgnoreCase);
    }
    sealed record Token(string Email, DateTime Expires);
    sealed class User
    {
        public string Email, MobileNumber = "", Password, FirstName = "", LastName = "", Gender = "";
        public bool External;
        public readonly Dictionary<int, Progress> Words = new();
        public readonly Dictionary<int, (bool Started, bool Completed)> Practices = new();
    }
    sealed class Progress
    {
        public int WordPoints, SynonymPoints, AntonymPoints;
        public bool IsWordCompleted, IsSynonymCompleted, IsAntonymCompleted, IsCompleted;
    }
    sealed class GameShow
    {
        public int GameShowProfileID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool Gender { get; set; }
        public string Grade { get; set; }
        public string AddressLineOne { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Pincode { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
    sealed class Payment
    {
        public int UserPurchaseID { get; set; }
        public string Email { get; set; }
        public string Country { get; set; }
        public decimal PaymentAmount { get; set; }
        public string CurrencyCode { get; set; }
        public DateTime PaymentDate { get; set; }
        public bool IsPaymentCompleted { get; set; }
        public string PaymentID { get; set; }
        public decimal CurrencyRate { get; set; }
        public DateTime PaymentUpdatedDate { get; set; }
    }
    sealed class Subscription
    {
        public string Email { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string PaymentID { get; set; }
    }
}
