namespace Torrarex.CardLogic
{
    /// <summary>
    /// Card ranks; each value is the rank's number, so Ace is 1 and King is 13.
    /// </summary>
    public enum CardValue
    {
        cvAce = 1, cvTwo, cvThree, cvFour, cvFive, cvSix, cvSeven, cvEight, cvNine, cvTen,
        cvJack, cvQueen, cvKing = 13, cvJoker
    }
}
