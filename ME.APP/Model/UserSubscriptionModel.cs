using System;

namespace ME.APP.Model
{
    /// <summary>The user's subscription, or a Message when there is none.</summary>
    public class UserSubscriptionModel
    {
        public DateTime EndDate { get; set; }
        public string PaymentID { get; set; }
        public string Message { get; set; }
    }
}
