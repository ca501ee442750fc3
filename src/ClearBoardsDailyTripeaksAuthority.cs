/*
 * Runs a daily TriPeaks challenge that is won by clearing a set number of boards, with bonus
 * animations turned off. Each board cleared below the target triggers a new deal. The win is
 * reported once the completed count reaches the target and no animation is pending.
 */
using System;
using System.Collections.Generic;

namespace Torrarex.Solitaire.TriPeaks
{
    using Torrarex.CardLogic;

    public class ClearBoardsDailyTripeaksAuthority : IDailyTripeaksAuthority, IClearBoardsAuthority
    {
        readonly int _boardsToClear;

        public int BoardsToClear { get { return _boardsToClear; } }

        public override ChallengeType ChallengeType { get { return ChallengeType.ClearBoards; } }

        public ClearBoardsDailyTripeaksAuthority(Dictionary<string, string> param)
            : base(param)
        {
            SuppressBonusAnimations = true;

            var failed = true;

            // A missing "BOARDSTOCLEAR" key and a value that is not an integer both leave failed
            // true, so construction throws.
            if (param != null && param.ContainsKey("BOARDSTOCLEAR"))
            {
                failed = !int.TryParse(param["BOARDSTOCLEAR"], out this._boardsToClear);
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

            // With BoardsToClear 3 and two boards completed, a cleared board redeals. The return
            // line reads BoardsCompleted and WaitingForAnimation again, after any Deal call.
            if (CheckWin() && BoardsCompleted() < BoardsToClear)
                Deal();

            return !CardSupply.WaitingForAnimation && BoardsCompleted() >= BoardsToClear;
        }
    }
}
