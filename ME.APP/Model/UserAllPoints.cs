/*
 * The player's scores as flat counters: two totals, then a completed count and a points value for
 * each kind of round (Word, Synonyms, Antynonyms) at each level (Novice, Competent, Expert).
 */
namespace ME.APP.Model
{
    /// <summary>The player's totals, and completed count and points of each round at each level.</summary>
    public class UserAllPoints
    {
        /// <summary>
        /// The totals are separate properties; nothing in this class derives them from the
        /// per-level values.
        /// </summary>
        public int AllPoints { get; set; }
        public int AllCompletedWordsCount { get; set; }
        public int WordLevelNoviceCompletedCount { get; set; }
        public int WordLevelNovicePoints { get; set; }
        public int WordLevelCompetentCompletedCount { get; set; }
        public int WordLevelCompetentPoints { get; set; }
        public int WordLevelExpertCompletedCount { get; set; }
        public int WordLevelExpertPoints { get; set; }
        public int SynonymsLevelNoviceCompletedCount { get; set; }
        public int SynonymsLevelNovicePoints { get; set; }
        public int SynonymsLevelCompetentCompletedCount { get; set; }
        public int SynonymsLevelCompetentPoints { get; set; }
        public int SynonymsLevelExpertCompletedCount { get; set; }
        public int SynonymsLevelExpertPoints { get; set; }
        public int AntynonymsLevelNoviceCompletedCount { get; set; }
        public int AntynonymsLevelNovicePoints { get; set; }
        public int AntynonymsLevelCompetentCompletedCount { get; set; }
        public int AntynonymsLevelCompetentPoints { get; set; }
        public int AntynonymsLevelExpertCompletedCount { get; set; }
        public int AntynonymsLevelExpertPoints { get; set; }
    }
}
