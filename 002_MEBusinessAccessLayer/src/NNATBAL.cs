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
            string strRespone = await ServiceAgent.ExecuteGetService(string.Empty, requestUrl);
            if (!strRespone.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return strRespone;
            }
            return null;
        }

        // Get all the Question
        public static async Task<string> GetQuestions(int ID)
        {
            string requestUrl = string.Format("api/NNATPractice/GetNNATPracticeListQuestionByID?id={0}", ID);
            string strRespone = await ServiceAgent.ExecuteGetService(string.Empty, requestUrl);
            if (!strRespone.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return strRespone;
            }
            return null;
        }
    }
}
