using System;
using System.Collections.Generic;
using System.Text;

namespace ME.APP.Helper
{
    /// <summary>The equation of a round: its numbers in order, with operators between them.</summary>
    public static class GenerateMathsExpression
    {
        static readonly Random random = new Random();
        static readonly string[] operators = { "+", "-", "×", "/" };

        /// <summary>
        /// Puts a random operator between each two numbers and returns the value by BODMAS
        /// (× and / before + and -, each left to right), rounded to two decimals so that the player
        /// can type it.
        /// </summary>
        public static double GetExpression(List<double> numbers, out string expression)
        {
            var text = new StringBuilder(numbers[0].ToString());
            double sum = 0, term = numbers[0], sign = 1;
            for (int i = 1; i < numbers.Count; i++)
            {
                string op = operators[random.Next(operators.Length)];
                text.Append(' ').Append(op).Append(' ').Append(numbers[i]);
                switch (op)
                {
                    case "×":
                        term *= numbers[i];
                        break;
                    case "/":
                        term /= numbers[i];
                        break;
                    default:
                        sum += sign * term;
                        sign = op == "+" ? 1 : -1;
                        term = numbers[i];
                        break;
                }
            }
            expression = text.ToString();
            return Math.Round(sum + sign * term, 2);
        }
    }
}
