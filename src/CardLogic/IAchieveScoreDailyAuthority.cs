namespace Torrarex.CardLogic
{
    /// <summary>
    /// A daily challenge won by reaching a score.
    /// </summary>
    public interface IAchieveScoreDailyAuthority
    {
    }
}
