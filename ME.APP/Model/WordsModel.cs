namespace ME.APP.Model
{
    /// <summary>A word of the rounds, with the player's progress in its level.</summary>
    public class WordsModel
    {
        public int WordID { get; set; }
        public string Word { get; set; }
        public string Meaning { get; set; }
        public string WordLevel { get; set; }
        /// <summary>Hint list of synonyms, comma-separated.</summary>
        public string Suggestion { get; set; }
        /// <summary>Accepted synonyms, comma-separated.</summary>
        public string CorrectAnswer { get; set; }
        public string AntonymsSuggestion { get; set; }
        public string AntonymsCorrectAnswer { get; set; }
        public int CompletedWordCount { get; set; }
        public int TotalWordCount { get; set; }
    }
}
