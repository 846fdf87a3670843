/*
 * The game's achievements as shared code names them; IAchievementsManager unlocks or increments
 * one, and AchievementModel ties each to its id.
 */
namespace NumbersAndCards.Models
{
    public enum Achievements
    {
        BEGGINER_PLAYER,
        EXPERIENCED_PLAYER,
        PRO_PLAYER,
        RELAXED,
        EASY_AS_PIE,
        LETTING_THE_PLANE,
        STUPID_BRAIN,
        GURU,
        BACHELOR_OF_SOQUETES,
        MASTER_OF_SOQUETES,
        TRICKY_PLAYER,
        SILENCE_PLEASE,
        FIGHTER,
        I_AM_IN_THE_BRAIN_LOTTERY,
        MANIAC,
        DEVIL,
        INFINITE_BALLS_OF_ENERGY,
        WELL_GET_FUCKED,
        OBSESSED
    }
}
