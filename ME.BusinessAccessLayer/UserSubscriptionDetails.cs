/*
 * Fetches a user's subscription details with the caller's token and returns the response text, or
 * null when it is empty; the email is appended to the query string without encoding.
 */
using System;
using System.Threading.Tasks;

namespace ME.BusinessAccessLayer
{
    public  class UserSubscriptionDetails
    {
        public static async Task<string> GetUserSubscriptionDetails(string email, string token)
        {
            string serviceUrl = "api/MEUserSubscriptions/GetUserSubscriptionDetails?email=" + email;
            var result = await ServiceAgent.ExecuteGetService(token, serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }
    }
}
