/*
 * Card suits; Card.ToString takes each suit's letter from the member's position.
 */
namespace Torrarex.CardLogic
{
    public enum CardSuit
    {
        csClubs, csDiamonds, csHearts, csSpades, csJoker
    }
}
