/*
 * Fetches the practice paper list and the questions of one paper as raw response text, passing an
 * empty token to the shared GET helper and turning an empty reply into null.
 */
using System;
using System.Threading.Tasks;

// Service object for the NNAT API.
namespace ME.BusinessAccessLayer
{
    public class NNATBAL
    {
        // Get all the practise papers
        public static async Task<string> GetPracticePapers()
        {
            string requestUrl = "api/NNATPractice/GetNNATPracticeList";
            string result = await ServiceAgent.ExecuteGetService(string.Empty, requestUrl);
            // An empty reply becomes null; ServiceAgent returns an empty string after any failure
            // other than a timeout.
            if (!result.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        // Get all the Question
        public static async Task<string> GetQuestions(int ID)
        {
            string requestUrl = string.Format("api/NNATPractice/GetNNATPracticeListQuestionByID?id={0}", ID);
            string result = await ServiceAgent.ExecuteGetService(string.Empty, requestUrl);
            if (!result.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }
    }
}
