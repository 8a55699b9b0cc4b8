/*
 * Checks the game helpers: GenerateTextbox numbering a word into letter and vowel Entry boxes,
 * CheckingResult colouring them, and GetExpression's value against Play.Bodmas.
 */
using ME.APP.Helper;
using Xamarin.Forms;
using Xunit;

namespace ME.Tests
{
    /// <summary>The rules of the rounds: the numbers of the boxes, their check, and the equation.</summary>
    public class GameRulesTests
    {
        static IEnumerable<string> Numbers(WrapLayout boxes) => boxes.Children.Cast<Entry>().Select(e => e.Placeholder);

        [Fact]
        public void GenerateTextbox_NumbersEveryLetterAndEveryVowel_RepeatsIncluded()
        {
            MEGenerateTextboxHelper.GenerateTextbox("Letter", out WrapLayout letters, out WrapLayout vowels);
            // Letters take their alphabet position and vowels their place in A, E, I, O, U, so
            // each E gives 2 and AUDIO's vowels give 1, 5, 3, 4.
            Assert.Equal(new[] { "12", "5", "20", "20", "5", "18" }, Numbers(letters));
            Assert.Equal(new[] { "2", "2" }, Numbers(vowels));
            MEGenerateTextboxHelper.GenerateTextbox("AUDIO", out letters, out vowels);
            Assert.Equal(new[] { "1", "5", "3", "4" }, Numbers(vowels));
            Assert.All(letters.Children.Cast<Entry>(), e => Assert.Equal(0, e.PlaceholderColor.A));
        }

        [Fact]
        public void CheckingResult_TurnsWrongAndEmptyBoxesRed_Only()
        {
            // BAT yields boxes B, A, T and a vowel box A: 2 is right for B, 2 is wrong for A, T
            // stays empty, and 1 is right for the vowel.
            MEGenerateTextboxHelper.GenerateTextbox("BAT", out WrapLayout letters, out WrapLayout vowels);
            var boxes = letters.Children.Concat(vowels.Children).Cast<Entry>().ToList();
            boxes[0].Text = "2";
            boxes[1].Text = "2";
            boxes[3].Text = "1";
            MEGenerateTextboxHelper.CheckingResult(letters, vowels);
            Assert.Equal(new[] { false, true, true, false }, boxes.Select(b => b.TextColor.ToString().Contains("R=1")));
        }

        [Fact]
        public void GetExpression_IsValuedByBodmas()
        {
            var numbers = new List<double> { 12, 6, 3, 2, 5, 4 };
            bool mixed = false;
            for (int i = 0; i < 200; i++)
            {
                double value = GenerateMathsExpression.GetExpression(numbers, out string expression);
                // The even-indexed tokens must be the numbers in their given order.
                Assert.Equal("12 6 3 2 5 4", string.Join(" ", expression.Split(' ').Where((_, j) => j % 2 == 0)));
                Assert.Equal(Play.Bodmas(expression), value.ToString());
                // Over 200 calls, some expression must put + or - before × or /, where precedence
                // changes the value.
                mixed |= System.Text.RegularExpressions.Regex.IsMatch(expression, @"[+-] \d+ [×/]");
            }
            Assert.True(mixed);
        }
    }
}
