using System.Collections.Generic;
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.Solitaire.TriPeaks;
using Xunit;

namespace Torrarex.Solitaire.TriPeaks.Tests
{
    /// <summary>
    /// Plays as the game screen does: Setup, Deal, then moves through the authority's card supply.
    /// </summary>
    internal static class Game
    {
        /// <summary>
        /// The order in which the tableaus of ClearableBoard are played.
        /// </summary>
        public static readonly int[] ClearOrder = Enumerable.Range(18, 10).Concat(Enumerable.Range(9, 9))
            .Concat(Enumerable.Range(3, 6)).Concat(Enumerable.Range(0, 3)).ToArray();

        public static T Start<T>(T authority, params string[] seeds) where T : TriPeaksAuthority
        {
            authority.Setup();
            if (authority is IDailyTripeaksAuthority daily)
            {
                daily.DeckSeeds = seeds.ToList();
                authority.CardSupply.IsGamePageLoaded = true;
            }
            else
            {
                authority.CardSupply.DeckSeed = seeds.FirstOrDefault();
            }
            Assert.True(authority.Deal());
            return authority;
        }

        public static Dictionary<string, string> Param(params string[] pairs)
        {
            return pairs.ToDictionary(pair => pair.Split('=')[0], pair => pair.Split('=')[1]);
        }

        /// <summary>
        /// A deck seed that the default deal lays out with the given cards in the given places
        /// ("FaceDown0" ... "Tableau27", "Waste", "Stock" for the stock's top card, "StockBottom");
        /// the other cards follow in the order they were made.
        /// </summary>
        public static string Board(params (string pile, string card)[] cards)
        {
            // The deal hands the stack's top card to FaceDown0, the next to FaceDown1 and so on.
            var deck = new uint[52];
            foreach (var (pile, card) in cards)
            {
                int slot = pile == "Waste" ? 23 : pile == "Stock" ? 22 : pile == "StockBottom" ? 0
                    : 51 - int.Parse(pile.TrimStart("FaceDownTableau".ToCharArray()));
                deck[slot] = (uint)("CDHS".IndexOf(card[1]) * 13 + "A23456789TJQK".IndexOf(card[0]) + 1);
            }
            var unused = new Queue<uint>(Enumerable.Range(1, 52).Select(i => (uint)i).Except(deck));
            for (int i = 0; i < deck.Length; i++)
                if (deck[i] == 0)
                    deck[i] = unused.Dequeue();
            return Pile.ConstructSeedFromDeck(deck, deck.Length);
        }

        /// <summary>
        /// Waste AC; each tableau of ClearOrder then holds the next rank up (2, 3 ... K, A, 2 ...),
        /// in clubs, diamonds and hearts, so the whole board is cleared in one chain.
        /// </summary>
        public static string ClearableBoard(params (string pile, string card)[] extra)
        {
            return ChainBoard("AC", ClearOrder, "23456789TJQKA23456789TJQKA23", extra);
        }

        /// <summary>
        /// The waste card; the k-th tableau of order then holds ranks[k], each rank's suits given
        /// in the order clubs, diamonds, hearts, spades.
        /// </summary>
        public static string ChainBoard(string waste, int[] order, string ranks, params (string pile, string card)[] extra)
        {
            var cards = new List<(string, string)> { ("Waste", waste) };
            for (int k = 0; k < order.Length; k++)
            {
                char rank = ranks[k];
                char suit = "CDHS"[cards.Count(c => c.Item2[0] == rank)];
                int tableau = order[k];
                cards.Add(((tableau < 18 ? "FaceDown" : "Tableau") + tableau, rank.ToString() + suit));
            }
            return Board(cards.Concat(extra).ToArray());
        }

        /// <summary>
        /// No tableau card is next to the stock's last card (KS), so drawing the stock out leaves no
        /// move.
        /// </summary>
        public static readonly string DeadBoard = Board(new[] { ("StockBottom", "KS") }.Concat(
            Enumerable.Range(18, 10).Select(i => ("Tableau" + i, "23456789TJ"[i - 18] + "C"))).ToArray());

        /// <summary>
        /// Plays the top card of tableau n onto the waste, flipping the face-down cards it uncovers.
        /// </summary>
        public static bool Play(TriPeaksAuthority authority, int n)
        {
            var tableau = authority.CardSupply.GetPile("Tableau" + n);
            var tokens = new List<string> { "MOVE", tableau.Name, "Waste", "1" };
            foreach (var revealed in authority.GetTableausRevealedByRemoving(tableau))
                tokens.AddRange(new[] { "MOVE", authority.GetFaceDownForTableau(revealed).Name, revealed.Name, "1" });
            return Do(authority, tokens.ToArray());
        }

        public static bool Do(TriPeaksAuthority authority, params string[] tokens)
        {
            var action = new CardAction(authority.CardSupply);
            action.Parse(tokens);
            return authority.CardSupply.DoAction(action);
        }

        public static bool Draw(TriPeaksAuthority authority)
        {
            return Do(authority, "MOVE", "Stock", "Waste", "1");
        }

        /// <summary>
        /// Plays ClearOrder's tableaus from the k-th up to (not including) the end-th.
        /// </summary>
        public static void PlayClearOrder(TriPeaksAuthority authority, int end = 28, int k = 0)
        {
            PlayInOrder(authority, ClearOrder.Take(end).Skip(k));
        }

        public static void PlayInOrder(TriPeaksAuthority authority, IEnumerable<int> tableaus)
        {
            foreach (int n in tableaus)
                Assert.True(Play(authority, n), "tableau " + n);
        }

        /// <summary>
        /// Every pile's cards, bottom first.
        /// </summary>
        public static string Layout(TriPeaksAuthority authority)
        {
            var names = new[] { "Root", "Stock", "Waste", "Joker" }.Concat(
                Enumerable.Range(0, 28).SelectMany(i => new[] { "FaceDown" + i, "Tableau" + i }));
            return string.Join(" ", names.Select(name =>
                name + ":" + string.Join(",", authority.CardSupply.GetPile(name).GetCards())));
        }

        public static string Top(TriPeaksAuthority authority, string pile)
        {
            return authority.CardSupply.GetPile(pile).Top?.ToString();
        }
    }
}
