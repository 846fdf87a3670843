/*
 * One purchasable item and whether the player has bought it.
 */
namespace NumbersAndCards.Models
{
    public class InAppBillingModel
    {
        public InAppBillingPurchases Purchase { get; set; }
        public bool IsBought { get; set; }
    }
}
