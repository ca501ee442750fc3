namespace Torrarex.CardLogic
{
    /// <summary>
    /// An authority that can grant the bonuses a player earns, such as extra deals and wild cards.
    /// </summary>
    public interface IBonusAuthority
    {
    }
}
