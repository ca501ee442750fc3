namespace Torrarex.CardLogic
{
    /// <summary>
    /// The rewards a player can take in exchange for watching an ad.
    /// </summary>
    public enum OptInAdBonusTypes
    {
        Plus1DealBonus, PlusWildCardBonus
    }
}
