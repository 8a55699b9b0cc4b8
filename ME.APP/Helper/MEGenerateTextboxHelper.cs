using System.Linq;
using Xamarin.Forms;

namespace ME.APP.Helper
{
    /// <summary>The answer boxes of the rounds: the digital root number of each letter, and of each vowel.</summary>
    public static class MEGenerateTextboxHelper
    {
        const string Vowels = "AEIOU";

        /// <summary>
        /// One box for each character of the word, whose Placeholder holds the letter's place in the
        /// alphabet (B 2, A 1, T 20), and one for each vowel of the word, whose Placeholder holds the
        /// vowel's number (A 1, E 2, I 3, O 4, U 5). The placeholder is transparent: the player does
        /// not see the number.
        /// </summary>
        public static void GenerateTextbox(string word, out WrapLayout letters, out WrapLayout vowels)
        {
            letters = new WrapLayout();
            vowels = new WrapLayout();
            foreach (char letter in word.ToUpper())
            {
                letters.Children.Add(NumberBox(letter - 'A' + 1));
                int vowel = Vowels.IndexOf(letter) + 1;
                if (vowel > 0)
                    vowels.Children.Add(NumberBox(vowel));
            }
        }

        /// <summary>Each box whose text is not its number turns red, the others green.</summary>
        public static void CheckingResult(WrapLayout letters, WrapLayout vowels)
        {
            foreach (Entry box in letters.Children.Concat(vowels.Children).Cast<Entry>())
                box.TextColor = box.Text == box.Placeholder ? Color.Green : Color.Red;
        }

        static Entry NumberBox(int number) => new Entry
        {
            Placeholder = number.ToString(),
            PlaceholderColor = Color.Transparent,
            Keyboard = Keyboard.Numeric,
            HorizontalTextAlignment = TextAlignment.Center,
            WidthRequest = 40
        };
    }
}
