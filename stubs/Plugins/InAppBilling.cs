// Stand-in for Plugin.InAppBilling, the app store's billing service, which is not rebuilt here. It
// connects and answers unpaid: no purchase is ever made. Only a test's own call to
// AnswerNextPurchase sets a purchase for the next PurchaseAsync to return.
using System;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        InAppBillingPurchase nextPurchase;

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>Null (unpaid) unless a test has set the next purchase.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, object verify = null)
        {
            InAppBillingPurchase purchase = nextPurchase;
            nextPurchase = null;
            return Task.FromResult(purchase);
        }

        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, string purchaseToken) =>
            Task.FromResult(new InAppBillingPurchase { ProductId = productId, PurchaseToken = purchaseToken });

        /// <summary>For tests only: the purchase that the next PurchaseAsync answers.</summary>
        public void AnswerNextPurchase(InAppBillingPurchase purchase) => nextPurchase = purchase;
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { InAppPurchase }

    public enum PurchaseError
    {
        BillingUnavailable, DeveloperError, GeneralError, UserCancelled, AppStoreUnavailable,
        PaymentNotAllowed, PaymentInvalid, ProductRequestFailed, RestoreFailed
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) => PurchaseError = error;

        public PurchaseError PurchaseError { get; }
    }
}
