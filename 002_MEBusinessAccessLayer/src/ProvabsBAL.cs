using System.Threading.Tasks;

// Service object for the Provabs API.
namespace ME.BusinessAccessLayer
{
    public class ProvabsBAL
    {
        // Get a random proverb
        public static async Task<string> GetRandomProverb(string token)
        {
            string requestUrl = "api/MEProverbs/GetRandomProverb";
            string strRespone = await ServiceAgent.ExecuteGetService(token, requestUrl);
            if (!strRespone.Equals(string.Empty, System.StringComparison.OrdinalIgnoreCase))
            {
                return strRespone;
            }
            return null;
        }
    }
}
