namespace ME.APP.Model
{
    /// <summary>A purchase record of the subscription.</summary>
    public class UserSubscriptionPayment
    {
        public int UserPurchaseID { get; set; }
    }
}
