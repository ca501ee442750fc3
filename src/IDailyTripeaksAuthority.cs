/*
 * Abstract base for daily TriPeaks challenges, adding an optional move limit, an optional
 * countdown timer and a list of deck seeds to the regular TriPeaks rules. GetScoreForAction marks
 * counted actions in their Tag, and OnRunSpecialAction raises or lowers TotalMoves as special
 * actions run or are undone while a limit is set. IsGameWon and CurrentMoveState compare
 * TotalMoves with MovesAllowed. Deal resets the count and, once the game page is loaded, forces
 * the first seed.
 */
using System;
using System.Collections.Generic;

namespace Torrarex.Solitaire.TriPeaks
{
    using Torrarex.CardLogic;

    public abstract class IDailyTripeaksAuthority : TriPeaksAuthority, IDailyAuthority, IGameAuthority
    {
        /// <summary>
        /// Reports the MaxDeals field, which the constructor seeds from the base implementation.
        /// </summary>
        public override int MAX_DEALS { get { return MaxDeals; } }

        private int _movesAllowed;
        public int MovesAllowed
        {
            get { return _movesAllowed; }
            set { _movesAllowed = value; }
        }
        public int TotalMoves { get; private set; }

        private int _startingTime;
        /// <summary>
        /// Zero seconds means no timer, and any nonzero value enables it.
        /// </summary>
        public bool TimerEnabled { get { return _startingTime != 0; } }
        public TimeSpan StartingTime
        {
            get { return new TimeSpan(0, 0, _startingTime); }
            set
            {
                // The cast truncates fractional seconds. A value of 90.7 seconds stores 90 and
                // turns countdown on, while 0.4 seconds stores 0 and turns it off.
                _startingTime = (int)value.TotalSeconds;
                CardSupply.IsTimerCountdown = _startingTime != 0;
            }
        }
        public virtual ChallengeType ChallengeType { get { return ChallengeType.Daily; } }

        public List<string> DeckSeeds { get; set; }

        /// <summary>
        /// Flag OR-ed into an action's Tag by GetScoreForAction.
        /// </summary>
        const int TAG_MOVEPERFORMED = 0x40000000;

        public IDailyTripeaksAuthority(object param)
        {
            MovesAllowed = 0;
            TotalMoves = 0;
            _startingTime = 0;
            MaxDeals = base.MAX_DEALS;

            DeckSeeds = new List<string>();
        }

        public override bool IsChallenge { get { return true; } }

        public override int GetStartingTime()
        {
            return _startingTime;
        }

        public override int GetScoreForAction(CardAction action)
        {
            foreach (var op in action.Ops)
            {
                // Marks the action only when a limit is set, the action has no undo count, and at
                // least one op is neither LifeNow nor NoBonusForThisMove. The break stops after
                // the first such op.
                if (MovesAllowed > 0 && action.GetActionUndoCount() == 0 &&
                    op.Opcode != CardOp.Op.LifeNow && op.Opcode != CardOp.Op.NoBonusForThisMove)
                {
                    action.Tag |= TAG_MOVEPERFORMED;
                    break;
                }
            }

            return base.GetScoreForAction(action);
        }

        public override void OnRunSpecialAction(int tag, bool undo)
        {
            if (MovesAllowed > 0)
            {
                // An undo gives the move back, so TotalMoves follows the move history.
                TotalMoves += undo ? -1 : +1;
            }

            base.OnRunSpecialAction(tag, undo);
        }

        public override bool IsGameWon()
        {
            if (MovesAllowed > 0)
            {
                // One move beyond the allowance is tolerated: with MovesAllowed 10, a win on the
                // 11th move still counts.
                return base.IsGameWon() && (TotalMoves <= MovesAllowed + 1);
            }

            return base.IsGameWon();
        }

        public override MoveState CurrentMoveState()
        {
            if (MovesAllowed > 0 && !CardSupply.WaitingForAnimation)
            {
                // Beyond the allowance plus one the game is lost outright, and at exactly the
                // allowance plus one it is lost unless that move won. Below that, or while
                // animating, the base state applies.
                if (TotalMoves > MovesAllowed + 1)
                {
                    return MoveState.Loss;
                }
                else if (TotalMoves == MovesAllowed + 1)
                {
                    if (!IsGameWon())
                        return MoveState.Loss;
                    else
                        return MoveState.InProgress;
                }
            }

            return base.CurrentMoveState();
        }


        public override CardOp GetHint(bool cycle = false)
        {
            // Returns a fresh CardOp with nothing parsed into it, and subclasses with a goal
            // supply their own hint.
            return new CardOp(CardSupply);
        }
        public void SetDealScript(string script)
        {
            DealScript = script;
        }
        public void SetNumBoardsCompleted(int numBoards)
        {
            NumBoardsCompleted = numBoards;
        }
        protected override string GetIthDeckSeed(int i)
        {
            // Before the game page loads, the base seeding is used. After that, seed i comes from
            // DeckSeeds, or is null when the list has no index i.
            if (!CardSupply.IsGamePageLoaded)
            {
                return base.GetIthDeckSeed(i);
            }

            if (DeckSeeds.Count > i)
                return DeckSeeds[i];

            return null;
        }

        public override bool Deal()
        {
            if (!CardSupply.IsGamePageLoaded)
            {
                return base.Deal();
            }

            //reset the total moves
            TotalMoves = 0;

            // Every deal after load uses seed 0, so each board repeats the same layout.
            if (DeckSeeds.Count > 0)
            {
                // always only show the first deal
                CardSupply.DeckSeed = DeckSeeds[0];
            }

            return base.Deal();
        }
    }
}
