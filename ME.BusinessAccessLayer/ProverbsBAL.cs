/*
 * Fetches one random proverb as raw response text, sending the caller's token as a bearer header
 * and returning null when the reply is empty.
 */
using System.Threading.Tasks;

// Service object for the Proverbs API.
namespace ME.BusinessAccessLayer
{
    public class ProverbsBAL
    {
        // Get a random proverb
        public static async Task<string> GetRandomProverb(string token)
        {
            string requestUrl = "api/MEProverbs/GetRandomProverb";
            string result = await ServiceAgent.ExecuteGetService(token, requestUrl);
            if (!result.Equals(string.Empty, System.StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }
    }
}
