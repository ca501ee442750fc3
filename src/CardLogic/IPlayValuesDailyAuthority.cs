namespace Torrarex.CardLogic
{
    /// <summary>
    /// A daily challenge won by playing a number of cards of one value.
    /// </summary>
    public interface IPlayValuesDailyAuthority
    {
    }
}
