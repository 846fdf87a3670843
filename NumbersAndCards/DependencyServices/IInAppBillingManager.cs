/*
 * Lists each in-app purchase with whether it is bought, and starts buying one, reporting success
 * as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NumbersAndCards.Models;

namespace NumbersAndCards.DependencyServices
{
    public interface IInAppBillingManager
    {
        Task<List<InAppBillingModel>> GetPurchases();
        Task<bool> Purchase(InAppBillingPurchases purchase);
    }
}
