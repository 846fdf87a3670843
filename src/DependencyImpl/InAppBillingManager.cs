/*
 * Implements the app's in-app billing interface on Android with the Plugin.InAppBilling
 * cross-platform API, and registers it with Xamarin.Forms' DependencyService. Each public call
 * connects to the billing service, runs one query or one purchase, and disconnects in a finally
 * block. It then disposes the plugin, so no connection is kept between calls. The shared
 * dictionary maps the app's purchase enum to store product ids; these ids are used both to start a
 * purchase and to match owned items. Failures are reported to App Center Crashes with text from
 * GetInAppBillingErrorMessage, and become an empty list or false instead of an exception.
 */
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Models;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.InAppBillingManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class InAppBillingManager : IInAppBillingManager
    {
        /// <summary>
        /// Store product id for each purchasable item. Purchase reads this before its try block, so
        /// an enum value missing here throws KeyNotFoundException before any connection is made.
        /// </summary>
        private Dictionary<InAppBillingPurchases, string> purchases = new Dictionary<InAppBillingPurchases, string>()
        {
            { InAppBillingPurchases.DOUBLE_MONEY, "0_double_money" },
            { InAppBillingPurchases.DOUBLE_EXP, "1_double_exp" },
            { InAppBillingPurchases.REMOVE_AD, "2_remove_ad" }
        };

        /// <summary>
        /// Returns one entry per known item with IsBought set. An empty list means the state could
        /// not be read: billing is unsupported, the connect failed, or an exception was caught. A
        /// three-entry list with every flag false means nothing is owned.
        /// </summary>
        public async Task<List<InAppBillingModel>> GetPurchases()
        {
            var billings = new List<InAppBillingModel>();
            if (!CrossInAppBilling.IsSupported)
                return billings;

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (connected)
                {
                    //check purchases
                    var purchasesList = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                    // An item counts as bought only if some returned purchase has its product id
                    // and is in the Purchased state. The '?.' together with '== true' turns a null
                    // purchase list into false.
                    billings.Add(new InAppBillingModel()
                    {
                        Purchase = InAppBillingPurchases.DOUBLE_MONEY,
                        IsBought = purchasesList?.Any(x => x.ProductId == purchases[InAppBillingPurchases.DOUBLE_MONEY] && x.State == PurchaseState.Purchased) == true
                    });

                    billings.Add(new InAppBillingModel()
                    {
                        Purchase = InAppBillingPurchases.DOUBLE_EXP,
                        IsBought = purchasesList?.Any(x => x.ProductId == purchases[InAppBillingPurchases.DOUBLE_EXP] && x.State == PurchaseState.Purchased) == true
                    });

                    billings.Add(new InAppBillingModel()
                    {
                        Purchase = InAppBillingPurchases.REMOVE_AD,
                        IsBought = purchasesList?.Any(x => x.ProductId == purchases[InAppBillingPurchases.REMOVE_AD] && x.State == PurchaseState.Purchased) == true
                    });
                }
                else
                {
                    billings = new List<InAppBillingModel>();
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                billings = new List<InAppBillingModel>();
                // The readable error text is attached under a fixed key so crash reports can be
                // grouped by operation.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "IN_APP_BILLING_GET_PURCHASE", GetInAppBillingErrorMessage(ex) } });
            }
            catch (Exception ex)
            {
                billings = new List<InAppBillingModel>();
                Crashes.TrackError(ex, new Dictionary<string, string> { { "IN_APP_BILLING_GET_PURCHASE", GetInAppBillingErrorMessage(ex) } });
            }
            finally
            {
                // Disconnect runs after every connect attempt, whether it succeeded or threw.
                // Dispose follows outside the try, so each call starts again from
                // CrossInAppBilling.Current.
                await billing.DisconnectAsync();
            }
            CrossInAppBilling.Dispose();
            return billings;
        }

        /// <summary>
        /// Buys one item. It returns true only when the connect succeeded and PurchaseAsync gave a
        /// non-null result; an unsupported platform, a failed connect or any caught exception gives
        /// false.
        /// </summary>
        public async Task<bool> Purchase(InAppBillingPurchases purchase)
        {
            if (!CrossInAppBilling.IsSupported)
                return false;

            var productId = purchases[purchase];
            var billing = CrossInAppBilling.Current;
            var result = true;
            try
            {
                var connected = await  billing.ConnectAsync();
                if (connected)
                {
                    // The fixed string is passed as the developer payload for this purchase.
                    var purchaseResult = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, "numbers_&_cards_payload");

                    result = purchaseResult != null;
                }
                else
                {
                    result = false;
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                result = false;
                // The product id is logged next to the error text so a failed purchase can be tied
                // to its item.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "IN_APP_BILLING_PURCHASE", GetInAppBillingErrorMessage(ex) }, { "IN_APP_BILLING_PURCHASE_PRODUCT_ID", productId } });
            }
            catch (Exception ex)
            {
                result = false;
                Crashes.TrackError(ex, new Dictionary<string, string> { { "IN_APP_BILLING_PURCHASE", GetInAppBillingErrorMessage(ex) }, { "IN_APP_BILLING_PURCHASE_PRODUCT_ID", productId } });
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            // The analytics event is sent only for a successful purchase, after the service is
            // disconnected.
            if (result)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("IN_APP_BILLING", new Dictionary<string, string> { { "PURCHASE", productId } });
            }
            CrossInAppBilling.Dispose();
            return result;
        }

        /// <summary>
        /// Maps the four handled PurchaseError values to user-facing text, and any other error code
        /// leaves the message empty. Exceptions that are not billing exceptions use their own
        /// Message.
        /// </summary>
        private string GetInAppBillingErrorMessage(Exception ex)
        {
            var message = string.Empty;

            if (ex is InAppBillingPurchaseException purchaseEx)
            {
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;

                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;

                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                }
            }
            else
                message = ex.Message;

            return message;
        }

    }
}
