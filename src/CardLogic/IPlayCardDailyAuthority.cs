namespace Torrarex.CardLogic
{
    /// <summary>
    /// A daily challenge won by playing one named card.
    /// </summary>
    public interface IPlayCardDailyAuthority
    {
    }
}
