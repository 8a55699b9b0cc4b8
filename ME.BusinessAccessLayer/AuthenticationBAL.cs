/*
 * Wraps the account endpoints of the remote service. Each static method builds a relative URL and,
 * for posts, an array of form key/value pairs, then hands them to ServiceAgent and returns its
 * response text unchanged, or null when that text is empty. The methods keep no state and need no
 * particular call order. ChangePassword and GetUserProfile send a caller-supplied token,
 * LoginExternal passes an empty one, and the rest use the post overload that takes no token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Plugin.Connectivity;
using ME.BusinessAccessLayer;

namespace ME.BusinessAccessLayer
{
    public class AuthenticationBAL
    {
        /// <summary>
        /// Sends the three form fields of the OAuth 2 password grant (grant_type, username,
        /// password) to the Token endpoint and returns the raw response text, so parsing it happens
        /// outside this method.
        /// </summary>
        public static async Task<string> GetToken(string userName, string password)
        {
            string serviceUrl = "/Token";
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username",userName),
                new KeyValuePair<string, string>("password",password)
            };
            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            // An ordinal comparison with String.Empty matches only a zero-length string, so
            // ignoring case has no effect here. Any non-empty body, including an error message
            // from the service, is returned as is, and only an empty one becomes null.
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> SignUpUser(string email, string mobileNumber, string password)
        {
            string serviceUrl = "api/Account/AddUserProfile";
            // The one password argument fills both Password and ConfirmPassword, so the two
            // confirmation fields always hold the same value at sign-up.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email),
                new KeyValuePair<string, string>("MobileNumber", mobileNumber),
                new KeyValuePair<string, string>("Password", password),
                new KeyValuePair<string, string>("ConfirmPassword", password)
            };
            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> ForgotPassword(string email)
        {
            string serviceUrl = "api/Account/ForgotUserPassword";
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email)
            };

            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            
            return null;
        }

        public static async Task<string> GetUserProfile(string token, string email)
        {
            string serviceUrl = "api/Account/GetUserProfile?email=" + WebUtility.UrlEncode(email);
            var result = await ServiceAgent.ExecuteGetService(token, serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> ChangePassword(string email, string oldPassword, string newPassword, string confirmNewPassword, string token)
        {
            string serviceUrl = "api/Account/ChangePassword";
            // ConfirmPassword comes from its own argument here, so any mismatch with NewPassword
            // is passed on to the service rather than checked locally.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email),
                new KeyValuePair<string, string>("OldPassword", oldPassword),
                new KeyValuePair<string, string>("NewPassword", newPassword),
                new KeyValuePair<string, string>("ConfirmPassword", confirmNewPassword)

            };

            
            // Uses the three-argument post overload so the caller's token travels with the form
            // pairs.
            var result = await ServiceAgent.ExecutePostService(token, serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> LoginExternal(string email)
        {
            string serviceUrl = "api/Account/LoginExternal";
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email",email)
            };

            // An empty string fills the token slot, so this post uses the token-taking overload
            // without a token value.
            var result = await ServiceAgent.ExecutePostService("",serviceUrl,list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

    }
}
