/*
 * Tests the plain TriPeaks authority through the shared Game helpers. Each test starts a game on a
 * seeded or hand-built board and drives it with plays, draws, raw actions, deals and bonuses. It
 * then checks the supply's piles and score and the authority's counters, hints and events. One
 * test also looks for the deck log written under the user's local application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torrarex.CardLogic;
using Xunit;
using static Torrarex.Solitaire.TriPeaks.Tests.Game;

namespace Torrarex.Solitaire.TriPeaks.Tests
{
    public class ArcadeTests
    {
        [Fact]
        public void DealLaysOutTheBoardFromTheSeed()
        {
            var game = Start(new TriPeaksAuthority(), "42");
            var supply = game.CardSupply;

            // The 18 face-down cards, the 10 open bottom-row cards, 1 waste card and 23 stock
            // cards make 52. Tableaus 0 to 17 start empty above their face-down cards.
            Assert.All(Enumerable.Range(0, 18), i => Assert.Equal(1, supply.GetPile("FaceDown" + i).Count));
            Assert.All(Enumerable.Range(0, 28), i => Assert.Equal(i < 18 ? 0 : 1, supply.GetPile("Tableau" + i).Count));
            Assert.Equal(1, supply.GetPile("Waste").Count);
            Assert.Equal(23, supply.GetPile("Stock").Count);
            // All other cards have left Root, so a joker is its top card.
            Assert.Equal(CardValue.cvJoker, supply.RootPile.Top.Value);
            Assert.Equal(Layout(game), Layout(Start(new TriPeaksAuthority(), "42")));

            // With no seed, a random number is chosen and kept as DeckSeed, and replaying that
            // number gives the same layout.
            var random = Start(new TriPeaksAuthority());
            Assert.True(int.TryParse(random.CardSupply.DeckSeed, out _));
            Assert.Equal(Layout(random), Layout(Start(new TriPeaksAuthority(), random.CardSupply.DeckSeed)));
        }

        [Fact]
        public void PlaysScoreTheChainAndOtherMovesAreRefused()
        {
            var game = Start(new TriPeaksAuthority(), ClearableBoard(("Stock", "5S")));
            var tips = new List<string>();
            game.OnTip += (sender, e) => tips.Add(e.Name);

            Assert.False(Play(game, 19)); // a 3 on the waste's ace
            Assert.Equal(new[] { "Tips_TriPeaks_InvalidMove" }, tips);
            Assert.True(Play(game, 18));
            Assert.True(Play(game, 19));
            // A chain's first play scores 100 and each later play 200 more, so the two plays give
            // 100 + 300.
            Assert.Equal(100 + 300, game.CardSupply.Score);

            Assert.True(Draw(game)); // the 5S ends the chain
            Assert.True(Play(game, 20));
            // A draw restarts the chain, so the next play scores 100 again, for 500 in all.
            Assert.Equal(400 + 100, game.CardSupply.Score);
        }

        [Fact]
        public void ClearingTheBoardScoresTheChainAndEachPeak()
        {
            var game = Start(new TriPeaksAuthority(), ClearableBoard());
            var bonuses = new List<int>();
            game.OnBonusEffect += (sender, e) => bonuses.Add(e.Points);

            PlayClearOrder(game);

            Assert.Equal(new[] { 500, 1000, 5000 }, bonuses);
            // The 28 plays of one chain score 100 + 200k for the k-th play from 0, which is 2,800
            // + 75,600 = 78,400. The three bonus events add 6,500, for 84,900.
            Assert.Equal(Enumerable.Range(0, 28).Sum(k => 100 + 200 * k) + 6500, game.CardSupply.Score);
            Assert.False(Draw(game)); // no stock draw once the peaks are clear

            // Peaks 0 and 1 go first: a King from the bottom row is then not the last peak card,
            // but the King that clears peak 2 is.
            var order = new[] { 18, 19, 20, 21, 22, 23, 24, 9, 10, 11, 12, 13, 14, 3, 4, 5, 6, 0, 1, 27, 26, 25, 17, 16, 15, 8, 7, 2 };
            // In this order, the twentieth play is tableau 27 and the last is tableau 2, and the
            // rank string has a K at both places.
            var king = Start(new TriPeaksAuthority(), ChainBoard("6C", order, "789TJQKA23456789TJQKA23432AK"));
            PlayInOrder(king, order.Take(20));
            Assert.False(king.WonWithKing);
            PlayInOrder(king, order.Skip(20));
            Assert.True(king.WonWithKing);
        }

        [Fact]
        public void OnlyTheMoveThatFlipsWhatItUncoversIsAllowed()
        {
            var game = Start(new TriPeaksAuthority(), ClearableBoard());
            Assert.True(Play(game, 18));

            Assert.False(Do(game, "MOVE", "Tableau19", "Waste", "1")); // uncovers tableau 9 without flipping it
            // The flip must name the uncovered tableau's own face-down pile, and the play must
            // move exactly one card.
            Assert.False(Do(game, "MOVE", "Tableau19", "Waste", "1", "MOVE", "FaceDown10", "Tableau10", "1"));
            Assert.False(Do(game, "MOVE", "Tableau19", "Waste", "2", "MOVE", "FaceDown9", "Tableau9", "1"));

            // A wild card lets tableau 20 go before 19, which then uncovers two cards at once.
            game.AddWildCard();
            Assert.True(Do(game, "MOVE", "Joker", "Waste", "1"));
            Assert.True(Play(game, 20));
            Assert.True(Play(game, 19));
            // Each tableau that playing 19 uncovered got its face-down card in that same action.
            Assert.Equal(1, game.CardSupply.GetPile("Tableau9").Count);
            Assert.Equal(1, game.CardSupply.GetPile("Tableau10").Count);
        }

        [Fact]
        public void NextBoardIsDealtWhenNoMoveIsLeft()
        {
            var game = Start(new TriPeaksAuthority(), DeadBoard);
            // Drawing until the stock is empty leaves this board with no play.
            while (Draw(game)) { }
            Assert.Equal(MoveState.AutoDeal, game.CurrentMoveState());

            Assert.True(game.Deal());
            Assert.Equal(2, game.CurrentDeal);
            // The second deal records its shuffle seed, a number, in the +SHUFFLE_1 option.
            Assert.True(int.TryParse(game.CardSupply.GetOption("+SHUFFLE_1"), out _));

            // With MaxDeals 1, the same stuck board reports NoMoreMoves instead of AutoDeal, and
            // Deal returns false.
            var last = Start(new TriPeaksAuthority { MaxDeals = 1 }, DeadBoard);
            while (Draw(last)) { }
            Assert.Equal(MoveState.NoMoreMoves, last.CurrentMoveState());
            Assert.False(last.Deal());
        }

        [Fact]
        public void ClearedBoardIsDealtAgainWithAFreeDealAndLogged()
        {
            // This is the folder FileManager writes into. A TriPeaksSolvableDeck_ file written
            // after the start must show up there.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Torrarex");
            // One second of slack before the start lets a file stamped in the same second still
            // count.
            var started = DateTime.Now.AddSeconds(-1);
            var game = Start(new TriPeaksAuthority(), ClearableBoard());
            int cleared = 0;
            game.BoardCleared += (sender, e) => cleared++;

            PlayClearOrder(game);
            Assert.Equal(MoveState.Blocked, game.CurrentMoveState());

            Assert.Equal(2, game.CurrentDeal);
            // A plain game has 3 deals, and clearing the board adds one, so the total is 4.
            Assert.Equal(4, game.TotalDeals);
            Assert.Equal(1, cleared);
            Assert.Equal(1, game.CardSupply.GetPile("Waste").Count);
            // The file write is async, so the test polls up to 50 times at 100 ms, five seconds in
            // all.
            for (int i = 0; i < 50 && !LogWrittenSince(folder, started); i++)
                Thread.Sleep(100);
            Assert.True(LogWrittenSince(folder, started));
        }

        private static bool LogWrittenSince(string folder, DateTime time)
        {
            return Directory.Exists(folder) && Directory.GetFiles(folder, "TriPeaksSolvableDeck_*")
                .Any(file => File.GetLastWriteTime(file) >= time);
        }

        [Fact]
        public void FreeDealCountsOnlyLoggedExtraDeals()
        {
            var logged = Start(new TriPeaksAuthority(), ClearableBoard());
            logged.AddExtraDeals(1);
            var unlogged = Start(new TriPeaksAuthority(), ClearableBoard());
            unlogged.AddExtraDeals(1, false);

            foreach (var game in new[] { logged, unlogged })
            {
                PlayClearOrder(game);
                game.IsGameWon();
            }

            // The logged extra deal counts: 3 + 1 for the clear + 1 logged = 5, with one free
            // deal. The unlogged one leaves 4 and no free deal.
            Assert.Equal((5, 1), (logged.TotalDeals, logged.FreeDeals));
            Assert.Equal((4, 0), (unlogged.TotalDeals, unlogged.FreeDeals));
        }

        [Fact]
        public void HintsNameThePlayableCardsThenTheStock()
        {
            var game = Start(new TriPeaksAuthority(), Board(("Waste", "5S"), ("Tableau18", "4S"), ("Tableau19", "6S"),
                ("Tableau20", "9C"), ("Tableau21", "9D"), ("Tableau22", "9H"), ("Tableau23", "TC"), ("Tableau24", "TD"),
                ("Tableau25", "TH"), ("Tableau26", "JC"), ("Tableau27", "JD")));

            // The 6S on tableau 19 and the 4S on tableau 18 both fit the 5S waste, and the other
            // tops, 9 to J, do not. The plain hint names the 6S.
            Assert.Equal("Tableau19", game.GetHint().GetPile(CardOp.eMoveParams.Start).Name);
            // Passing true steps through the hints: the two playable cards, higher first, then the
            // stock, then back to the start.
            var cycle = Enumerable.Range(0, 4).Select(i => game.GetHint(true).GetPile(CardOp.eMoveParams.Start).Name);
            Assert.Equal(new[] { "Tableau19", "Tableau18", "Stock", "Tableau19" }, cycle);

            var stuck = Start(new TriPeaksAuthority(), DeadBoard);
            while (Draw(stuck)) { }
            // With no play and no stock left, the hint is an op whose opcode is NONE.
            Assert.Equal(CardOp.Op.NONE, stuck.GetHint().Opcode);
        }

        [Fact]
        public void UndoTakesBackTheLastMoveButNotADeal()
        {
            var game = Start(new TriPeaksAuthority(), ClearableBoard());
            var before = Layout(game);
            Assert.True(Play(game, 18));
            var afterFirst = Layout(game);
            Assert.True(Play(game, 19)); // flips tableau 9

            Assert.True(game.CardSupply.Undo());
            Assert.Equal(afterFirst, Layout(game));
            // Undoing the second play takes off its 300, leaving the first play's 100. Only one
            // entry stays in CardsClearedWerePeaks.
            Assert.Equal(100, game.CardSupply.Score);
            Assert.Single(game.CardsClearedWerePeaks);
            Assert.True(game.CardSupply.Undo());
            Assert.Equal(before, Layout(game));
            // The log is now empty, so there is nothing to undo.
            Assert.False(game.CardSupply.Undo());

            Assert.True(game.Deal());
            // Supply.Undo takes back only actions made entirely of MOVE ops, so the deal just made
            // stays.
            Assert.False(game.CardSupply.Undo());
        }

        [Fact]
        public void DealDataDealsTheSameBoardInANewGame()
        {
            var game = Start(new TriPeaksAuthority(), ClearableBoard());
            Play(game, 18);
            Play(game, 19);
            Draw(game);
            var data = game.GenerateDealData();

            var copy = new TriPeaksAuthority();
            // The copy gets the deal script before Start and starts from the data's seed. It must
            // then match the played game, including its moves.
            copy.ForceDealScript(data.Script);
            Start(copy, data.Seed);

            Assert.Equal(Layout(game), Layout(copy));
        }

        [Fact]
        public void BonusesAddADealAndAWildCard()
        {
            var game = Start(new TriPeaksAuthority(), ClearableBoard());

            game.ApplyCurrentOptInAdBonus(OptInAdBonusTypes.Plus1DealBonus);
            // The default 3 deals become 4, and the extra deal is logged.
            Assert.Equal(4, game.TotalDeals);
            Assert.Equal(1, game.CardSupply.NumExtraDealsSoFar());

            game.ApplyCurrentOptInAdBonus(OptInAdBonusTypes.PlusWildCardBonus);
            // The wild card arrives as a joker on the Joker pile, shown as "**".
            Assert.Equal("**", Top(game, "Joker"));
            Assert.True(Do(game, "MOVE", "Joker", "Waste", "1"));
            Assert.True(Play(game, 21)); // a 5, which the ace under the joker would refuse
        }

        [Fact]
        public void ResetDealsTheSameBoardsFromScoreZero()
        {
            var game = Start(new TriPeaksAuthority(), "42");
            var first = Layout(game);
            game.Deal();
            var second = Layout(game);
            Draw(game);

            // Reset keeps the seed, so the next two deals repeat the first two boards and the
            // score starts again at 0.
            game.Reset();
            Assert.True(game.Deal());
            Assert.Equal(0, game.CardSupply.Score);
            Assert.Equal(first, Layout(game));
            Assert.True(game.Deal());
            Assert.Equal(second, Layout(game));
        }

        [Fact]
        public void OnlyUncoveredTableauCardsArePickedAndOnlyTheWasteTakesThem()
        {
            var game = Start(new TriPeaksAuthority(), "42");
            var supply = game.CardSupply;
            var tableauCard = supply.GetPile("Tableau18").Top;

            Assert.True(game.CanPickupCard(tableauCard) && game.CanKeyboardFocusCard(tableauCard));
            // Face-down cards cannot be picked up or focused, and the stock's top card cannot be
            // picked up.
            Assert.False(game.CanPickupCard(supply.GetPile("FaceDown0").Top) || game.CanKeyboardFocusCard(supply.GetPile("FaceDown0").Top));
            Assert.False(game.CanPickupCard(supply.GetPile("Stock").Top));
            Assert.True(game.CanAcceptCards(supply.GetPile("Waste")));
            // The waste takes cards, and a tableau does not.
            Assert.False(game.CanAcceptCards(supply.GetPile("Tableau18")));

            // While a blocking animation runs, not even an open tableau card can be picked up.
            supply.WaitingForBlockingAnimation = true;
            Assert.False(game.CanPickupCard(tableauCard));
        }
    }
}
