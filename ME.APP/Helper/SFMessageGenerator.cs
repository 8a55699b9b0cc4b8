/*
 * Looks up the text shown after a round by its pair of task and message number, with the numbers
 * taken from the Constants enums.
 */
using System.Collections.Generic;

namespace ME.APP.Helper
{
    /// <summary>The messages of the rounds, by task (Constants.Tasks) and message number.</summary>
    public static class SFMessageGenerator
    {
        /// <summary>
        /// Keys are tuples of ints, so each enum value is cast, and the pair (Fail, 4) uses a bare
        /// number.
        /// </summary>
        static readonly Dictionary<(int, int), string> messages = new Dictionary<(int, int), string>
        {
            { ((int)Constants.Tasks.Status, (int)Constants.ErrorMessages.AnswerRightMsg), "Great! Your answer is right." },
            { ((int)Constants.Tasks.Fail, (int)Constants.ErrorMessages.TryAgainMsg), "Oops! Something is wrong, please try again." },
            { ((int)Constants.Tasks.Fail, 4), "Oops! The answer is wrong, please solve the equation again." }
        };

        /// <summary>
        /// A pair not in the table throws KeyNotFoundException, for example (Status, TryAgainMsg),
        /// which is (1, 3).
        /// </summary>
        public static string MessageGenerator(int task, int message) => messages[(task, message)];
    }
}
