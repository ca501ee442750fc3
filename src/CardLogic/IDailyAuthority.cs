namespace Torrarex.CardLogic
{
    /// <summary>
    /// An authority for a daily challenge.
    /// </summary>
    public interface IDailyAuthority
    {
    }
}
