namespace Torrarex.CardLogic
{
    /// <summary>
    /// Raised by an authority each time a deal is asked for.
    /// </summary>
    public delegate void OnAuthorityDealEventHanlder();
}
