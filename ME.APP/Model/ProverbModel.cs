/*
 * Holds the text of a single proverb.
 */
namespace ME.APP.Model
{
    public class ProverbModel
    {
        public string Proverb { get; set; }
    }
}
