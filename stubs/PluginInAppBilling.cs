// Stand-in for Plugin.InAppBilling over a store that answers unpaid: a purchase fails and nothing
// is owned, unless a test's own call sets PaymentsApproved. It is not a store: no payment is made.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Unlike Plugin.InAppBilling, which queries the store for each item type, the owned list here
    /// is one static list shared by every instance, and itemType is ignored.
    /// </summary>
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Pending
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        NotConnected
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBilling : IDisposable
    {
        private bool connected;

        /// <summary>
        /// Connects while the device is online.
        /// </summary>
        public Task<bool> ConnectAsync()
        {
            connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            return Task.FromResult(connected);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            CheckConnected();
            return Task.FromResult(CrossInAppBilling.Owned.Select(x => new InAppBillingPurchase { ProductId = x, State = PurchaseState.Purchased }));
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            CheckConnected();
            if (!CrossInAppBilling.PaymentsApproved)
            {
                throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
            }
            CrossInAppBilling.Owned.Add(productId);
            return Task.FromResult(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased });
        }

        public void Dispose() => connected = false;

        private void CheckConnected()
        {
            if (!connected)
            {
                throw new InAppBillingPurchaseException(PurchaseError.NotConnected);
            }
        }
    }

    public static class CrossInAppBilling
    {
        private static InAppBilling current;

        /// <summary>
        /// Whether the store takes payments; only a test sets it.
        /// </summary>
        public static bool PaymentsApproved { get; set; }

        internal static List<string> Owned { get; } = new List<string>();

        public static bool IsSupported => true;

        public static InAppBilling Current => current ??= new InAppBilling();

        public static void Dispose()
        {
            current?.Dispose();
            current = null;
        }

        /// <summary>
        /// Reset has no counterpart in the plugin. It clears the approval and the owned list, which
        /// otherwise persist across instances and Dispose.
        /// </summary>
        public static void Reset()
        {
            PaymentsApproved = false;
            Owned.Clear();
        }
    }
}
