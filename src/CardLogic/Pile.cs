using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrarex.CardLogic
{
    /// <summary>
    /// An ordered stack of cards, bottom card first.
    /// </summary>
    public class Pile
    {
        /// <summary>
        /// Starts a deck seed, so that it can never be read as a plain number.
        /// </summary>
        private const string DeckSeedPrefix = "DECK:";

        private readonly List<Card> _cards = new List<Card>();

        public Pile(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public int Count { get { return _cards.Count; } }
        public bool Empty { get { return _cards.Count == 0; } }
        public Card Top { get { return Empty ? null : _cards[_cards.Count - 1]; } }

        /// <summary>
        /// The pile's own list, bottom card first.
        /// </summary>
        public List<Card> GetCards()
        {
            return _cards;
        }

        /// <summary>
        /// 1 is the top card, 2 the one beneath it, and so on.
        /// </summary>
        public Card NthFromTop(int n)
        {
            return _cards[_cards.Count - n];
        }

        /// <summary>
        /// Takes the card from the pile that holds it, if any, and puts it on top of this one.
        /// </summary>
        public void AddNew(Card card)
        {
            if (card.Pile != null)
                card.Pile._cards.Remove(card);
            _cards.Add(card);
            card.Pile = this;
        }

        /// <summary>
        /// Orders the pile's cards from the seed and returns the seed that gives that order. A deck
        /// seed puts its cards on top in the order listed; a number shuffles the cards other than
        /// jokers above the jokers, the same way on every run; any other seed is replaced by a new
        /// random number.
        /// </summary>
        public string Shuffle(string seed)
        {
            // Starting from the order the cards were made, a seed gives one order whatever the
            // pile held before.
            _cards.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));

            if (seed != null && seed.StartsWith(DeckSeedPrefix, StringComparison.Ordinal))
            {
                var listed = new List<Card>();
                foreach (var sequence in seed.Substring(DeckSeedPrefix.Length).Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var card = _cards.Find(c => c.Sequence == int.Parse(sequence));
                    if (card != null)
                        listed.Add(card);
                }
                _cards.RemoveAll(listed.Contains);
                _cards.AddRange(listed);
                return seed;
            }

            int number;
            if (!int.TryParse(seed, out number))
            {
                number = new Random().Next();
                seed = number.ToString();
            }

            var others = _cards.Where(c => c.Value != CardValue.cvJoker).ToList();
            var random = new Random(number);
            for (int i = others.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                var swap = others[i];
                others[i] = others[j];
                others[j] = swap;
            }
            _cards.RemoveAll(others.Contains);
            _cards.AddRange(others);
            return seed;
        }

        /// <summary>
        /// A deck seed listing the cards with the sequences deck[0 .. count-1], bottom first; 0
        /// marks an unused slot and is skipped.
        /// </summary>
        public static string ConstructSeedFromDeck(uint[] deck, int count)
        {
            return DeckSeedPrefix + string.Join(",", deck.Take(count).Where(sequence => sequence != 0));
        }
    }
}
