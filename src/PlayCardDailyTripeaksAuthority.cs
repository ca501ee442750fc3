/*
 * Runs a daily challenge that is won by playing one named card onto the waste pile. The card name
 * comes from "CARDTOPLAY" and is normalised so that a two-digit rank becomes T plus the final
 * character. GetScoreForAction sets GoalCompleted when a move lands on a non-empty waste holding
 * the named card, and Deal clears the flag. GetHint points at the highest-numbered tableau pile
 * whose top is that card.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrarex.Solitaire.TriPeaks
{
    using Torrarex.CardLogic;

    public class PlayCardDailyTripeaksAuthority : IDailyTripeaksAuthority, IPlayCardDailyAuthority
    {
        private const string Key_CardToPlay = "CARDTOPLAY";

        bool GoalCompleted;
        string CardToPlay;

        public override ChallengeType ChallengeType { get { return ChallengeType.PlayCard; } }

        /// <summary>
        /// Exposes the single goal as a count: 1 once completed, otherwise 0.
        /// </summary>
        public int NumberPlayed { get { return GoalCompleted ? 1 : 0; } }

        public PlayCardDailyTripeaksAuthority(Dictionary<string, string> param)
            : base(param)
        {
            SuppressBonusAnimations = true;

            if (param != null && param.ContainsKey(Key_CardToPlay))
            {
                // Uppercasing first makes "10d" and "10D" both become "TD".
                CardToPlay = GetCardValue(param[Key_CardToPlay].ToUpperInvariant());
            }
            else
                throw new Exception("Invalid parameter passed in creating Daily Challenge");

        }

        public override bool Deal()
        {
            GoalCompleted = false;

            return base.Deal();
        }

        public override int GetScoreForAction(CardAction action)
        {
            bool allowed = false;
            //check the operations
            foreach (var op in action.Ops)
            {
                var p = op.GetPile(CardOp.eMoveParams.Finish);
                // Only a MOVE whose destination is the waste pile, and which leaves that pile
                // non-empty, enables the scan below.
                if (op.Opcode == CardOp.Op.MOVE && p.Type.Equals("Waste") && !p.Empty)
                {
                    allowed = true;
                    break;
                }
            }
            if (allowed)
            {
                // The whole waste is scanned, not just its top, so the named card counts if it is
                // anywhere in the waste when a qualifying move is scored. Nothing here sets
                // GoalCompleted back to false.
                foreach (var a in CardSupply.GetPile("Waste").GetCards())
                {
                    if (a.ToString().Equals(CardToPlay))
                    {
                        GoalCompleted = true;
                        break;
                    }
                }
            }

            return base.GetScoreForAction(action);
        }


        public override bool IsGameWon()
        {
            if (CardSupply.IsWaitingForAds)
                return false;

            // No redeal happens here: once ads and animations are idle, the result depends only on
            // GoalCompleted.
            return !CardSupply.WaitingForAnimation && GoalCompleted;
        }

        public override CardOp GetHint(bool cycle = false)
        {
            List<CardOp> hints = new List<CardOp>();

            //find the card value on tableau
            var foundit = false;
            var closestPile = 0;
            // Piles 27 down to 0 are searched and the first match stops the loop, so the hint
            // names the highest-numbered pile showing the card.
            for (var i = 27; i >= 0; i--)
            {
                var tableau = CardSupply.GetPile("Tableau" + i);
                if (!tableau.Empty && tableau.Top.ToString().Equals(CardToPlay))
                {
                    closestPile = i;
                    foundit = true;
                    break;
                }
            }
            if (foundit)
            {
                var strings = new List<string>();
                // The hint is a "CHALLENGE" op whose single argument is the card's Sequence,
                // parsed from index 0 of the array.
                strings.Add("CHALLENGE");
                var card = CardSupply.GetPile("Tableau" + closestPile).Top;
                strings.Add(card.Sequence.ToString());

                var option = new CardOp(CardSupply);
                option.Parse(strings.ToArray(), 0);
                hints.Add(option);
            }

            return hints.Count > 0 ? hints[0] : new CardOp(CardSupply);
        }

        private string GetCardValue(string card)
        {
            // The first two characters are tested as an integer, so "10H" becomes "TH" while "QH"
            // or "5H" come back unchanged. Input shorter than two characters makes Substring
            // throw.
            if (int.TryParse(card.Substring(0, 2), out _))
            {
                //ten is either "10" or "TD"... convert "10" to "TD"
                return "T" + card[card.Length - 1].ToString();
            }
            return card;
        }
    }
}
