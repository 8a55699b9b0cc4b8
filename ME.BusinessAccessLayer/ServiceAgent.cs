/*
 * Sends GET, POST and PUT requests to the backing service and returns each response body as text.
 * Every call first probes the IPv6 address with a two-second reachability check and uses the IPv4
 * address when that check fails. It then builds a fresh HttpClient on that base address and
 * disposes it after the one request. GET turns errors into a string, while the POST and PUT
 * methods catch only cancellation and let other exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ME.BusinessAccessLayer
{
    class ServiceAgent
    {
        // The setting ME_SERVICE_URL, when set, points both addresses at that service.
        static string URL4 = Environment.GetEnvironmentVariable("ME_SERVICE_URL") ?? "http://203.0.113.10:8141/";
        /// <summary>
        /// This is the address probed first; when the environment setting is present both fields
        /// hold the same text, so the probe's outcome no longer changes the target.
        /// </summary>
        static string URL6 = Environment.GetEnvironmentVariable("ME_SERVICE_URL") ?? "http://[2001:db8::c0b]:8141/";
        public static async Task<string> ExecuteGetService(string tokenValue, string serviceUrl)
        {
            string hitUri = string.Empty;
            string strReceiveResponse = string.Empty;
            try
            {
                // IsReachable is given 2000 ms; a false result sends the request to URL4 instead.
                var isReachable = await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(URL6, 2000);
                if (isReachable)
                    hitUri = URL6;
                else
                    hitUri = URL4;

               
               
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(hitUri);
                    httpClient.Timeout = TimeSpan.FromSeconds(30);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    // The token goes in an Authorization header with scheme bearer;
                    // GetRandomProverb passes its caller's token, while NNATBAL passes an empty
                    // string.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", tokenValue);

                    // The body is read and returned whatever the HTTP status, as the status code
                    // is never checked.
                    strReceiveResponse = await httpClient.GetAsync(serviceUrl).Result.Content.ReadAsStringAsync();
                }
                return strReceiveResponse;
            }
            catch (TimeoutException ex)
            {
                // A timeout yields this fixed message; being non-empty, it passes the callers'
                // empty check and is handed on as if it were a response body.
                return "Plese try again";
            }
            catch (Exception ex)
            {
                // Any other failure, including an unreachable host, yields an empty string, which
                // the callers turn into null.
                return string.Empty;
            }
        }


        /// <summary>
        /// Form-encodes the pairs as an application/x-www-form-urlencoded body and posts them with
        /// a bearer token; only TaskCanceledException, which HttpClient raises on its 30-second
        /// timeout, becomes the retry message, and other exceptions reach the caller.
        /// </summary>
        public static async Task<string> ExecutePostService(string token, string serviceUrl,
            KeyValuePair<string, string>[] contentKeyValuePair)
        {
            string hitUri = string.Empty;
            string strReceiveResponse = string.Empty;
            try
            {
                var isReachable = await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(URL6, 2000);
                if (isReachable)
                    hitUri = URL6;
                else
                    hitUri = URL4;

               
               
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(hitUri);
                    httpClient.Timeout = TimeSpan.FromSeconds(30);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token);

                    var content = new FormUrlEncodedContent(contentKeyValuePair);
                    strReceiveResponse =
                        await (await httpClient.PostAsync(serviceUrl, content)).Content.ReadAsStringAsync();
                }
                return strReceiveResponse;
            }
            catch (TaskCanceledException ex)
            {
                return "Plese try again";
            }
        }


        /// <summary>
        /// Works like the token POST but with PUT; here the reachability probe runs before the try,
        /// so an exception from it propagates.
        /// </summary>
        public static async Task<string> ExecutePutService(string token, string serviceUrl, KeyValuePair<string, string>[] contentKeyValuePair)
        {
            string hitUri = string.Empty;
            var isReachable = await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(URL6, 2000);
            if (isReachable)
                hitUri = URL6;
            else
                hitUri = URL4;

            string strReceiveResponse = string.Empty;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(hitUri);
                    httpClient.Timeout = TimeSpan.FromSeconds(30);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token);

                    var content = new FormUrlEncodedContent(contentKeyValuePair);
                    strReceiveResponse =
                        await (await httpClient.PutAsync(serviceUrl, content)).Content.ReadAsStringAsync();
                }
                return strReceiveResponse;
            }
            catch (TaskCanceledException ex)
            {
                return "Plese try again";
            }
        }

        /// <summary>
        /// This token-free POST, used by UserPracticeBAL, sends no Authorization header, leaves
        /// Accept as is and keeps HttpClient's default timeout instead of 30 seconds.
        /// </summary>
        public static async Task<string> ExecutePostService(string serviceUrl,
            KeyValuePair<string, string>[] contentKeyValuePair)
        {
            string hitUri = string.Empty;
            string strReceiveResponse = string.Empty;
            try
            {
                var isReachable = await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(URL6, 2000);
                if (isReachable)
                    hitUri = URL6;
                else
                    hitUri = URL4;

                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(hitUri);
                    var content = new FormUrlEncodedContent(contentKeyValuePair);
                    strReceiveResponse =
                        await (await httpClient.PostAsync(serviceUrl, content)).Content.ReadAsStringAsync();
                }
                return strReceiveResponse;
            }
            catch (TaskCanceledException ex)
            {
                return "Plese try again";
            }
        }
    }
}
