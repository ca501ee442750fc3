/*
 * Checks the daily TriPeaks challenge authorities: each test builds one from a parameter
 * dictionary, starts it with deck seeds through the Game helpers, plays tableaus in ClearOrder or
 * draws from the stock, and asserts wins, losses, counters and hints. A ClearableBoard seed is
 * cleared by one full PlayClearOrder, after which the authority deals the next seed.
 */
using System;
using Torrarex.CardLogic;
using Xunit;
using static Torrarex.Solitaire.TriPeaks.Tests.Game;

namespace Torrarex.Solitaire.TriPeaks.Tests
{
    public class DailyTests
    {
        [Fact]
        public void DailyRulesLimitMovesAndGiveNoHint()
        {
            var game = new ClearBoardsDailyTripeaksAuthority(Param("BOARDSTOCLEAR=1")) { MovesAllowed = 27 };
            Start(game, ClearableBoard(), "42");
            game.StartingTime = TimeSpan.FromSeconds(90);

            Assert.Equal("AC", Top(game, "Waste"));
            // No hint is given even though the 2C on tableau 18 can go onto the AC.
            Assert.Equal(CardOp.Op.NONE, game.GetHint().Opcode);
            Assert.Equal((90, true, true), (game.GetStartingTime(), game.TimerEnabled, game.CardSupply.IsTimerCountdown));
            PlayClearOrder(game); // the 28th move wins: one past the limit still counts
            Assert.Equal(28, game.TotalMoves);
            Assert.True(game.IsGameWon());
            // A won game still reports InProgress, not Loss, despite going past MovesAllowed.
            Assert.Equal(MoveState.InProgress, game.CurrentMoveState());

            var limited = Start(new ClearBoardsDailyTripeaksAuthority(Param("BOARDSTOCLEAR=1")) { MovesAllowed = 1 }, "42");
            Draw(limited);
            Draw(limited);
            Assert.Equal(MoveState.Loss, limited.CurrentMoveState());
            // Undo takes back the second draw, lowering TotalMoves from 2 to 1 and lifting the
            // loss; two more draws bring the loss back.
            Assert.True(limited.CardSupply.Undo());
            Assert.Equal(1, limited.TotalMoves);
            Assert.NotEqual(MoveState.Loss, limited.CurrentMoveState());
            Draw(limited);
            Draw(limited);
            Assert.Equal(MoveState.Loss, limited.CurrentMoveState());
        }

        [Fact]
        public void AchieveScoreDealsClearedBoardsUntilTheScoreIsReached()
        {
            var game = Start(new AchieveScoreDailyTripeaksAuthority(Param("SCOREREQUIRED=100000")), ClearableBoard(), ClearableBoard());

            PlayClearOrder(game);
            Assert.False(game.IsGameWon());
            // Clearing one board falls short of 100000, so the second seed is dealt.
            Assert.Equal(2, game.CurrentDeal);
            PlayClearOrder(game);
            Assert.True(game.IsGameWon());
        }

        [Fact]
        public void ChallengesRefuseMissingOrBadParameters()
        {
            // Assert.Throws matches the type exactly, so each bad parameter set must raise
            // System.Exception itself, not a subclass.
            Assert.Throws<Exception>(() => new AchieveScoreDailyTripeaksAuthority(Param()));
            Assert.Throws<Exception>(() => new AchieveScoreDailyTripeaksAuthority(Param("SCOREREQUIRED=lots")));
            Assert.Throws<Exception>(() => new ClearBoardsDailyTripeaksAuthority(Param("BOARDSTOCLEAR=")));
            Assert.Throws<Exception>(() => new PlayCardDailyTripeaksAuthority(null));
            Assert.Throws<Exception>(() => new PlayValuesDailyTripeaksAuthority(Param("NUMBERTOPLAY=2", "VALUETOPLAY=cvEleven")));
        }

        [Fact]
        public void ClearBoardsIsWonOnceEnoughBoardsAreCleared()
        {
            var game = Start(new ClearBoardsDailyTripeaksAuthority(Param("BOARDSTOCLEAR=2")), ClearableBoard(), ClearableBoard());

            PlayClearOrder(game);
            Assert.False(game.IsGameWon());
            Assert.Equal(1, game.BoardsCompleted());
            PlayClearOrder(game);
            Assert.True(game.IsGameWon());
        }

        [Fact]
        public void PlayCardIsWonWhenTheCardReachesTheWasteInThisDeal()
        {
            var game = Start(new PlayCardDailyTripeaksAuthority(Param("CARDTOPLAY=10c")), ClearableBoard());
            var expected = new CardOp(game.CardSupply);
            expected.Parse(new[] { "CHALLENGE", game.CardSupply.GetPile("Tableau26").Top.Sequence.ToString() });

            Assert.Equal("TC", Top(game, "Tableau26"));
            Assert.Equal(expected, game.GetHint());
            // ClearOrder entries 0 to 7 are tableaus 18 to 25; entry 8, tableau 26, holds the TC.
            PlayClearOrder(game, 8);
            Assert.False(game.IsGameWon());
            PlayClearOrder(game, 9, 8);
            Assert.True(game.IsGameWon());

            // Only a play in the current deal counts, so the win is gone after the next deal.
            Assert.True(game.Deal());
            Assert.False(game.IsGameWon());
        }

        [Fact]
        public void PlayValuesCountsTableauPlaysOfTheValueAcrossDeals()
        {
            var game = Start(new PlayValuesDailyTripeaksAuthority(Param("NUMBERTOPLAY=3", "VALUETOPLAY=cvSeven")),
                ClearableBoard(("Stock", "7S")), ClearableBoard());
            var expected = new CardOp(game.CardSupply);
            expected.Parse(new[] { "CHALLENGE", "7" }); // the 7C on tableau 23

            Assert.Equal(expected, game.GetHint());
            // Entries 0 to 5 end at tableau 23, the 7C; Undo uncounts it and entry 5 alone replays
            // it.
            PlayClearOrder(game, 6);
            Assert.Equal(1, game.NumberPlayed);
            Assert.True(game.CardSupply.Undo());
            Assert.Equal(0, game.NumberPlayed);
            PlayClearOrder(game, 6, 5);
            Assert.True(Draw(game)); // the 7S from the stock does not count
            Assert.Equal(1, game.NumberPlayed);

            // Entries 6 to 27 include entry 18, tableau 17, the 7D, giving 2 and clearing the
            // first deal.
            PlayClearOrder(game, 28, 6);
            Assert.Equal(2, game.NumberPlayed);
            Assert.False(game.IsGameWon());
            // Entry 5 of the second deal is its 7C, the third seven.
            PlayClearOrder(game, 6);
            Assert.True(game.IsGameWon());
        }
    }
}
