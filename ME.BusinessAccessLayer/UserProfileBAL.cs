/*
 * Reads and writes a user's profile and game-show profile through the service, and registers a
 * user from a social login. Lookups and the query-string profile update are GETs, while
 * UpdateUserProfilePostMethod, GameShowRegisterUpdate and SocialLoginPostMethod post form pairs.
 * Every request goes out with an empty token or through the post overload that takes none. Each
 * method returns the response text, or null when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ME.BusinessAccessLayer
{
    public class UserProfileBAL
    {
        public static async Task<string> GetUserProfile(string token, string email)
        {
            // Queries the UserProfile route, which is distinct from the Account route used by
            // AuthenticationBAL.GetUserProfile, and sends an empty token.
            string serviceUrl = "api/UserProfile/GetUserProfile?email=" + WebUtility.UrlEncode(email);
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateUserProfile(string email, string mobilenumber, string firstName, string lastName, string gender,string token)
        {
            string serviceUrl = "api/UserProfile/UpdateProfile?email=" + WebUtility.UrlEncode(email) + "&firstName=" + WebUtility.UrlEncode(firstName) + "&lastName=" + WebUtility.UrlEncode(lastName) + "&gender=" + WebUtility.UrlEncode(gender);
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateUserProfilePostMethod(string email, string firstName, string lastName, string gender)
        {
            string serviceUrl = "api/UserProfile/UpdateUserProfileDetails";           
            // Sends the same four profile fields as UpdateUserProfile, but in the request body
            // instead of the query string, so no manual encoding happens here.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email),
                new KeyValuePair<string, string>("FirstName", firstName),
                new KeyValuePair<string, string>("LastName", lastName),
                new KeyValuePair<string, string>("Gender",gender)
            };
            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> GameShowRegisterUpdate(string gameshowprofileid,string firstname,string lastname,string email,string mobilenumber,string gender,string grade,string address,string city,string country,string pincode,string latitude,string longitude)
        {
            string serviceUrl = "api/MEGameShow/AddUpdateGameShowProfile";
            // mobilenumber is sent under the PhoneNumber key and address under AddressLineOne. The
            // key order differs from the parameter order, so match fields by name, not by
            // position, when editing. Latitude, longitude and pincode are strings whose format the
            // caller decides.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("GameShowProfileID", gameshowprofileid),
                new KeyValuePair<string, string>("FirstName",firstname),
                new KeyValuePair<string, string>("LastName",lastname),
                new KeyValuePair<string,string>("Email",email),
                new KeyValuePair<string,string>("PhoneNumber",mobilenumber),
                new KeyValuePair<string,string>("Grade",grade),
                new KeyValuePair<string,string>("Latitude",latitude),
                new KeyValuePair<string,string>("Longitude",longitude),
                new KeyValuePair<string,string>("AddressLineOne",address),
                new KeyValuePair<string,string>("City",city),
                new KeyValuePair<string,string>("Country",country),
                new KeyValuePair<string,string>("Pincode",pincode),
                new KeyValuePair<string,string>("Gender",gender)
            };

            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> GetUserGameShowProfile(string token, string email)
        {
            string serviceUrl = "api/MEGameShow/GetGameShowUserProfile?email=" + WebUtility.UrlEncode(email);
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string>SocialLoginPostMethod(string email)
        {
            // Posts only the email to RegisterExternal, the same single field that
            // AuthenticationBAL.LoginExternal posts to LoginExternal.
            string serviceUrl = "api/Account/RegisterExternal";
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email)
            };

            // An empty string fills the token slot of the three-argument post overload.
            var result = await ServiceAgent.ExecutePostService("",serviceUrl,list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

    }
}
