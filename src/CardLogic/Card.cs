namespace Torrarex.CardLogic
{
    /// <summary>
    /// One card of a Supply. Sequence numbers the cards 1 ... Count in the order the supply made
    /// them, so a deck seed can list them.
    /// </summary>
    public class Card
    {
        private const string Ranks = "A23456789TJQK*";
        private const string Suits = "CDHS*";

        public Card(CardValue value, CardSuit suit, int sequence)
        {
            Value = value;
            Suit = suit;
            Sequence = sequence;
        }

        public CardValue Value { get; private set; }
        public CardSuit Suit { get; private set; }
        public int ValueNum { get { return (int)Value; } }
        public int Sequence { get; private set; }

        /// <summary>
        /// The pile that holds the card; Pile.AddNew keeps it up to date.
        /// </summary>
        public Pile Pile { get; internal set; }

        /// <summary>
        /// Rank then suit, such as "TH" for the ten of hearts or "QS"; a joker is "**".
        /// </summary>
        public override string ToString()
        {
            return Ranks[ValueNum - 1].ToString() + Suits[(int)Suit];
        }
    }
}
