/*
 * An immutable record of one achievement: the game's Achievements value together with its id,
 * name, description, locked state and the steps made so far. Every value is set once by the
 * constructor and only read afterwards, so showing a changed achievement needs a new model.
 */
namespace NumbersAndCards.Models
{
    public class AchievementModel
    {
        public AchievementModel(Achievements achievement, string id, string name, string description, bool isLocked, int currentSteps)
        {
            this.Achievement = achievement;
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.IsLocked = isLocked;
            this.CurrentSteps = currentSteps;
        }

        public Achievements Achievement { get; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public bool IsLocked { get; }

        /// <summary>
        /// Steps made so far; 0 for an achievement that is not incremental.
        /// </summary>
        public int CurrentSteps { get; }
    }
}
