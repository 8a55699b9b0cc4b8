using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using ME.APP;
using ME.APP.Helper;
using ME.BusinessAccessLayer;
using ME.Host;
using Newtonsoft.Json;
using Xunit;

namespace ME.Tests
{
    /// <summary>The app on the host's phone, driven by the host's typed commands, against the test server.</summary>
    sealed class Play
    {
        public const string Home = "MATH AND ENGLISH";

        public Phone Phone { get; }
        public string PropertiesPath { get; }
        public string Screen { get; private set; }

        Play(string propertiesPath)
        {
            PropertiesPath = propertiesPath;
            Phone = new Phone(propertiesPath, () => new App());
        }

        /// <summary>Starts the app as a new process does: its shared state at its first values.</summary>
        public static Play Start(string propertiesPath = null)
        {
            GlobalConstants.Variable_Email = GlobalConstants.Variable_Token = null;
            GlobalConstants.Variable_Password_Change = GlobalConstants.IsHome = false;
            GlobalConstants.Points = GlobalConstants.IsWordCompleted = 0;
            GlobalConstants.GameLevel = "A";
            var play = new Play(propertiesPath ?? Path.Combine(Path.GetTempPath(), "me-tests", Guid.NewGuid() + ".json"));
            play.Screen = play.Phone.Start();
            Assert.DoesNotContain("CRASH", play.Screen);
            return play;
        }

        /// <summary>A new user whose saved session the app finds at its start: it opens the home screen.</summary>
        public static async Task<(Play Play, string Email)> SignedIn()
        {
            string email = await ServerTests.SignUp();
            var token = JsonConvert.DeserializeObject<Dictionary<string, string>>(await AuthenticationBAL.GetToken(email, ServerTests.Password));
            string path = Path.Combine(Path.GetTempPath(), "me-tests", Guid.NewGuid() + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["Email"] = email, ["Token"] = token["access_token"], ["TokenExpiryDate"] = token["expireDate"], ["Points"] = "0"
            }));
            Play play = Start(path);
            Assert.Equal(Home, play.Title);
            return (play, email);
        }

        public Play Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Screen = Phone.Do(command);
                Assert.DoesNotContain("CRASH", Screen);
                Assert.DoesNotContain("still busy", Screen);
            }
            return this;
        }

        /// <summary>Plays the steps while the service can't be reached: the BAL's addresses point at a closed port.</summary>
        public Play Unreachable(Action<Play> steps)
        {
            Type agent = typeof(AuthenticationBAL).Assembly.GetType("ME.BusinessAccessLayer.ServiceAgent");
            void PointAt(string url)
            {
                foreach (string field in new[] { "URL4", "URL6" })
                    agent.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, url);
            }
            PointAt("http://127.0.0.1:1/");
            try
            {
                steps(this);
            }
            finally
            {
                PointAt(Environment.GetEnvironmentVariable("ME_SERVICE_URL"));
            }
            return this;
        }

        IEnumerable<string> Lines => Screen.Split(Environment.NewLine);

        public string Title => Lines.First(l => l.StartsWith("== ")).Trim('=', ' ');

        /// <summary>The open alert's message, without its buttons.</summary>
        public string Alert => Lines.Where(l => l.StartsWith("ALERT: "))
            .Select(l => Regex.Replace(l.Substring(7), @"( \[[^\]]*\])+$", "").Trim()).FirstOrDefault();

        /// <summary>The text that the named view shows, or null when it is not on the screen.</summary>
        public string Text(string name) =>
            Lines.Where(l => l.StartsWith("  " + name + " ")).Select(l => Regex.Match(l, "\"(.*)\"").Groups[1].Value).FirstOrDefault();

        /// <summary>Plays the boxes of a round for these letters, then the equation's value by BODMAS.</summary>
        public Play Solve(string letters) => Check(letters).Do("type etAns " + Bodmas(Text("lbEquation")), "tap btnSubmit");

        /// <summary>Types each letter's and vowel's number in the boxes of a round and checks them.</summary>
        public Play Check(string letters)
        {
            Fill(letters).Do("tap btnCheck");
            Assert.Equal("Great! Your answer is right.", Alert);
            return Do("answer ok");
        }

        /// <summary>Types each letter's and vowel's number in the boxes of a round.</summary>
        public Play Fill(string letters)
        {
            letters = letters.ToUpperInvariant();
            string[] vowels = letters.Where(c => "AEIOU".Contains(c)).Select(c => ("AEIOU".IndexOf(c) + 1).ToString()).ToArray();
            for (int i = 0; i < letters.Length; i++)
                Do($"type stBox.{i + 1} {letters[i] - 'A' + 1}");
            for (int i = 0; i < vowels.Length; i++)
                Do($"type stBoxVowels.{i + 1} {vowels[i]}");
            return this;
        }

        /// <summary>From the home screen, plays the word round and opens the synonym round.</summary>
        public string ToSynonyms()
        {
            Do("tap START GAME");
            string word = Text("lblGeneratedWord");
            Solve(word).Do("answer ok", "tap btnNextRound");
            Assert.Equal("SYNONYMS", Title);
            return word;
        }

        /// <summary>Plays the synonym or antonym round with the first word of its hint.</summary>
        public string PlayHint(string hintLabel)
        {
            string answer = Text(hintLabel).Substring("Hint : ".Length).Split(',')[0].Trim();
            Do("type etSyn " + answer, "tap btnCheck").Solve(answer);
            return answer;
        }

        /// <summary>The value of "a op b op c ..." with × and / before + and -, rounded to two decimals.</summary>
        public static string Bodmas(string expression)
        {
            string[] tokens = expression.Split(' ');
            var terms = new List<double> { double.Parse(tokens[0]) };
            var signs = new List<int> { 1 };
            for (int i = 1; i < tokens.Length; i += 2)
            {
                double number = double.Parse(tokens[i + 1]);
                switch (tokens[i])
                {
                    case "×": terms[^1] *= number; break;
                    case "/": terms[^1] /= number; break;
                    default: terms.Add(number); signs.Add(tokens[i] == "+" ? 1 : -1); break;
                }
            }
            return Math.Round(terms.Select((t, i) => signs[i] * t).Sum(), 2).ToString(CultureInfo.CurrentCulture);
        }
    }
}
