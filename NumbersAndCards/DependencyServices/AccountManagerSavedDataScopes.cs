/*
 * Names each slot of saved data that IAccountManager's SaveData, GetData and RemoveData take as
 * scope.
 */
namespace NumbersAndCards.DependencyServices
{
    public enum AccountManagerSavedDataScopes
    {
        AccountData,
        Cards,
        Decks,
        Campaign,
        Challenges,
        TwoCardsChallenges,
        Energy,
        Rewards,
        Inventory,
        Lessons,
        LoginReward
    }
}
