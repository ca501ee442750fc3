/*
 * Runs a daily TriPeaks challenge that is won by reaching a required score, possibly across
 * several boards. When a board is cleared before the score is reached, a fresh deal follows and
 * play goes on. The threshold is read once from the constructor's parameter dictionary.
 */
using System;
using System.Collections.Generic;

namespace Torrarex.Solitaire.TriPeaks
{
    using Torrarex.CardLogic;

    public class AchieveScoreDailyTripeaksAuthority : IDailyTripeaksAuthority, IAchieveScoreDailyAuthority
    {
        private readonly int _scoreRequired;

        public int ScoreRequired { get { return _scoreRequired; } }

        public override ChallengeType ChallengeType { get { return ChallengeType.AchieveScore; } }

        public AchieveScoreDailyTripeaksAuthority(Dictionary<string, string> param)
            : base(param)
        {
            // A missing "SCOREREQUIRED" key and a value that is not an integer both leave failed
            // true, so construction throws.
            var failed = true;

            if (param != null && param.ContainsKey("SCOREREQUIRED"))
            {
                failed = !int.TryParse(param["SCOREREQUIRED"], out this._scoreRequired);

            }

            if (failed)
            {
                throw new Exception("Invalid parameter passed in creating Daily Challenge");
            }
        }

        public override bool IsGameWon()
        {
            if (CardSupply.WaitingForAnimation)
                return false;

            if (CardSupply.IsWaitingForAds)
                return false;

            if (!CardSupply.IsGamePageLoaded)
                return false;

            // Example with ScoreRequired 1000: a cleared board at score 800 calls Deal and returns
            // false, while a score of 1000 returns true whatever the board state.
            if (CheckWin() && CardSupply.Score < ScoreRequired)
                Deal();

            return CardSupply.Score >= ScoreRequired;
        }
    }
}
