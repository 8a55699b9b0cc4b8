/*
 * Fetches game words from the service and reports a user's progress and points back to it. The
 * three GetRandom methods differ only in endpoint and in which arguments they add to the query
 * string, and all of them send the caller's token. UpdateWordStatus records completion through a
 * GET query. The three Update...Points methods post form fields to one shared endpoint, each with
 * its own completion-flag and points keys. Every method returns the service's response text, or
 * null when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ME.BusinessAccessLayer
{
    public class MEWordBAL
    {
        public static async Task<string> GetRandomWord(string token, string level, string email)
        {
            string serviceUrl = "api/MEWords/GetRandomWordWithLevelAndUser?level=" + level + "&email=" + WebUtility.UrlEncode(email);
            var result = await ServiceAgent.ExecuteGetService(token, serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> GetRandomSynonyms(string token, string GameLevel)
        {
            // GameLevel is appended as given, so it must contain no characters that need escaping.
            string serviceUrl = "api/MEWords/GetRandomWordWithSynonymsWithLevel?level=" + GameLevel;
            var result = await ServiceAgent.ExecuteGetService(token, serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> GetRandomAntonyms(string token, string GameLevel)
        {
            string serviceUrl = "api/MEWords/GetRandomWordWithAntonymsWithLevel?level=" + GameLevel;
            var result = await ServiceAgent.ExecuteGetService(token, serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateWordStatus(string token, string email, string wordID)
        {
            // The completion update travels as a GET with email encoded and wordID inserted as
            // given, so wordID must already be URL-safe.
            string serviceUrl = "api/MEWords/UpdateUserWordCompleteStatus?email=" + WebUtility.UrlEncode(email) + "&wordID=" + wordID;
            var result = await ServiceAgent.ExecuteGetService(token, serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> GetGamePoints(string email)
        {
            string serviceUrl = "api/MEWords/GetUserAllPoints?email=" + WebUtility.UrlEncode(email);
            // Passes an empty token, so the request identifies the user only by the encoded email.
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateGameWordPoints(string email, string wordID, string wordLevel, string points, string isWordCompleted)
        {
            // Shares its endpoint with UpdateGameSynonymPoints and UpdateGameAntonymPoints. The
            // keys IsWordCompleted and WordPoins are what set this call apart as word progress, so
            // renaming a key changes which field the service receives.
            string serviceUrl = "api/MEWords/AddUpdateUserPointsByWord";
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email),
                new KeyValuePair<string, string>("WordID", wordID),
                new KeyValuePair<string, string>("WordLevel",wordLevel),
                new KeyValuePair<string, string>("IsWordCompleted",isWordCompleted),
                new KeyValuePair<string, string>("WordPoins",points)
            };
            // The two-argument post overload is used, so no token accompanies these points.
            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateGameSynonymPoints(string email, string wordID, string wordLevel, string points, string isSynonymCompleted)
        {
            string serviceUrl = "api/MEWords/AddUpdateUserPointsByWord";
            // Same endpoint and common fields as the word version; IsSynonymCompleted and
            // SynonymPoints carry the synonym result. Points and the flag arrive as strings, so
            // the caller chooses their format, e.g. "10" and "True".
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email),
                new KeyValuePair<string, string>("WordID", wordID),
                new KeyValuePair<string, string>("WordLevel",wordLevel),
                new KeyValuePair<string, string>("IsSynonymCompleted",isSynonymCompleted),
                new KeyValuePair<string, string>("SynonymPoints",points)
            };

            
            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateGameAntonymPoints(string email, string wordID, string wordLevel, string points, string isAntonymCompleted)
        {
            string serviceUrl = "api/MEWords/AddUpdateUserPointsByWord";
            // The keys IsAntnonymCompleted and AntnonymPoints mark this call as antonym progress
            // on the shared endpoint and must match the service's field names exactly.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", email),
                new KeyValuePair<string, string>("WordID", wordID),
                new KeyValuePair<string, string>("WordLevel",wordLevel),
                new KeyValuePair<string, string>("IsAntnonymCompleted",isAntonymCompleted),
                new KeyValuePair<string, string>("AntnonymPoints",points)
            };
            var result = await ServiceAgent.ExecutePostService(serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }
    }
}
