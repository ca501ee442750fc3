/*
 * Challenge kinds; the members take the values 0 through 4 in the order listed.
 */
namespace Torrarex.CardLogic
{
    public enum ChallengeType
    {
        Daily, AchieveScore, ClearBoards, PlayCard, PlayValues
    }
}
