/*
 * Posts a user's practice progress as form fields and returns the raw reply, or null when it is
 * empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

// Service object for the MEUserPractices API.
namespace ME.BusinessAccessLayer
{
    public class UserPracticeBAL
    {
        // Update the current User's progress
        public static async Task<string> UpdateUserPracticeDetails(string isStarted, string id,
            string isCompleted, string email)
        {
            string requestUrl = "api/MEUserPractices/UpdateUserPracticeDetails";
            // The four values go as form fields named isStarted, id, isCompleted and email,
            // already as strings, so the caller chooses their text form.
            KeyValuePair<string, string>[] keyValue =
            {
                new KeyValuePair<string, string>("isStarted", isStarted),
                new KeyValuePair<string, string>("id", id),
                new KeyValuePair<string, string>("isCompleted", isCompleted),
                new KeyValuePair<string, string>("email", email)
            };
            // Uses the token-free post overload, so no Authorization header is sent.
            string result = await ServiceAgent.ExecutePostService(requestUrl, keyValue);
            if (!result.Equals(string.Empty, System.StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }
    }
}
