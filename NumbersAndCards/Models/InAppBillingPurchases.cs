/*
 * The in-app purchases offered, as IInAppBillingManager buys them.
 */
namespace NumbersAndCards.Models
{
    public enum InAppBillingPurchases
    {
        DOUBLE_MONEY,
        DOUBLE_EXP,
        REMOVE_AD
    }
}
