/*
 * Records subscription purchases and payments with the service and reads them back by email.
 * InsertSubscriptionPaymentDetails and UpdateSubscriptionPaymentDetails post to the same
 * AddUpdatePaymentDetails endpoint with the caller's token. The first sends a record with no
 * purchase or payment IDs that is marked not completed, and the second sends the full set of
 * purchase and payment fields. InsertUserSubscriptionDetails, UpdateUserSubscriptionDetails and
 * GetUserPaymentDetails are GETs with an empty token. Each method returns the response text, or
 * null when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ME.BusinessAccessLayer
{
    public class UserSubscriptionPaymentBAL
    {
        public static async Task<string> InsertSubscriptionPaymentDetails(string Email, string PaymentAmount, string CurrencyCode, string CurrencyRate, string token)
        {
            string serviceUrl = "api/MEUserSubscriptionPayments/AddUpdatePaymentDetails";
            // Both date fields are today's local date at midnight, formatted by DateTime.ToString
            // in the current culture, so their layout (month-first or day-first) depends on the
            // device locale. IsPaymentCompleted is sent as the string False.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("Email", Email),
                new KeyValuePair<string, string>("PaymentDate", DateTime.Today.ToString()),
                new KeyValuePair<string, string>("PaymentAmount", PaymentAmount),
                new KeyValuePair<string, string>("CurrencyCode", CurrencyCode),
                new KeyValuePair<string, string>("CurrencyRate", CurrencyRate),
                new KeyValuePair<string, string>("IsPaymentCompleted", false.ToString()),
                new KeyValuePair<string, string>("PaymentUpdatedDate", DateTime.Today.ToString())
            };
            var result = await ServiceAgent.ExecutePostService(token, serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> InsertUserSubscriptionDetails(string email, string country)
        {
            // email and country are inserted as given, without UrlEncode, so both must already be
            // URL-safe.
            string serviceUrl = "api/MEUserSubscriptionPayments/AddPaymentDetails?email=" + email + "&country=" + country;
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateSubscriptionPaymentDetails(string UserPurchaseID, string UserID, string PaymentID, string PaymentDate, string PaymentAmount, string CurrencyCode, string CurrencyRate, bool IsPaymentCompleted, string PaymentUpdatedDate, string token)
        {
            string serviceUrl = "api/MEUserSubscriptionPayments/AddUpdatePaymentDetails";
            // Both date fields are filled from DateTime.Today, as in
            // InsertSubscriptionPaymentDetails. The bool IsPaymentCompleted becomes True or False
            // through ToString.
            var list = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("UserPurchaseID", UserPurchaseID),
                new KeyValuePair<string, string>("UserID", UserID),
                new KeyValuePair<string, string>("PaymentID", PaymentID),
                new KeyValuePair<string, string>("PaymentDate", System.DateTime.Today.ToString()),
                new KeyValuePair<string, string>("PaymentAmount", PaymentAmount),
                new KeyValuePair<string, string>("CurrencyCode", CurrencyCode),
                new KeyValuePair<string, string>("CurrencyRate", CurrencyRate),
                new KeyValuePair<string, string>("IsPaymentCompleted", IsPaymentCompleted.ToString()),
                new KeyValuePair<string, string>("PaymentUpdatedDate", System.DateTime.Today.ToString())
            };
            var result = await ServiceAgent.ExecutePostService(token, serviceUrl, list);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> UpdateUserSubscriptionDetails(int userPurchaseID, bool isPayComp, string paymentID)
        {
            // string.Format renders the int and bool with ToString, e.g. 42, true and p1 give
            // ...?userPurchaseID=42&isPayComp=True&paymentID=p1. paymentID is not encoded.
            string serviceUrl = string.Format("api/MEUserSubscriptionPayments/UpdatePaymentDetails?userPurchaseID={0}&isPayComp={1}&paymentID={2}",userPurchaseID,isPayComp,paymentID);
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }

        public static async Task<string> GetUserPaymentDetails(string token, string email)
        {
            // email is appended without encoding and the request carries an empty token, so the
            // lookup is keyed only by the email text.
            string serviceUrl = "api/MEUserSubscriptionPayments/GetPaymentDetailByEmail?email=" + email;
            var result = await ServiceAgent.ExecuteGetService("", serviceUrl);
            if (!result.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            return null;
        }
    }
}
