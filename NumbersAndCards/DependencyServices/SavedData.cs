namespace NumbersAndCards.DependencyServices
{
    /// <summary>
    /// Base of every item that the account manager saves in one scope of the cloud.
    /// </summary>
    public abstract class SavedData
    {
    }
}
