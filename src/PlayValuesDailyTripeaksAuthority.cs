/*
 * Runs a daily challenge that is won by playing a given card value onto the waste a set number of
 * times, across as many deals as needed. GetScoreForAction tags qualifying moves with
 * TAG_VALUEPLAYED. OnRunSpecialAction counts tagged actions up when run and down when undone.
 * IsGameWon redeals each cleared board until the count is reached, and GetHint gathers every
 * tableau top card of the value into one challenge op.
 */
using System;
using System.Collections.Generic;

namespace Torrarex.Solitaire.TriPeaks
{
    using Torrarex.CardLogic;

    public class PlayValuesDailyTripeaksAuthority : IDailyTripeaksAuthority, IPlayValuesDailyAuthority
    {
        public const string Key_NumToPlay = "NUMBERTOPLAY";
        public const string Key_ValueToPlay = "VALUETOPLAY";

        const int TAG_VALUEPLAYED = 0x00010000;

        int NumPlayed;
        int NumToPlay;
        // must be string of enum value in CardValue
        CardValue ValueToPlay;

        public CardValue Value { get { return ValueToPlay; } }

        public int NumberToPlay { get { return NumToPlay; } }

        public int NumberPlayed { get { return NumPlayed; } }

        public override ChallengeType ChallengeType { get { return ChallengeType.PlayValues; } }

        public PlayValuesDailyTripeaksAuthority(Dictionary<string, string> param)
            : base(param)
        {
            SuppressBonusAnimations = true;

            var failed = true;

            // Both keys must be present and both values must parse, otherwise construction throws.
            if (param != null && param.ContainsKey(Key_NumToPlay) && param.ContainsKey(Key_ValueToPlay))
            {
                failed = false;

                if (!int.TryParse(param[Key_NumToPlay], out NumToPlay))
                    failed = true;

                if (!Enum.TryParse<CardValue>(param[Key_ValueToPlay], true, out ValueToPlay))
                    failed = true;
            }

            NumPlayed = 0;

            if (failed)
            {
                throw new Exception("Invalid parameter passed in creating Daily Challenge");
            }
        }

        public override void Reset()
        {
            // A restarted game begins with zero cards of the value played.
            NumPlayed = 0;

            base.Reset();
        }

        public override int GetScoreForAction(CardAction action)
        {
            // determine if we ran this op
            foreach (var op in action.Ops)
            {
                var p = op.GetPile(CardOp.eMoveParams.Finish);

                // A move counts only if it goes into the waste from a pile other than the stock.
                // The waste must also hold more than Number cards, which keeps the NthFromTop
                // index in range, and the card at that position must have the target value.
                if (op.Opcode == CardOp.Op.MOVE &&
                    p.Type.Equals("Waste") &&
                    !op.GetPile(CardOp.eMoveParams.Start).Type.Equals("Stock") &&
                    p.Count > op.GetNumber(CardOp.eMoveParams.Number) &&
                    p.NthFromTop(op.GetNumber(CardOp.eMoveParams.Number)).Value == ValueToPlay)
                {
                    // and store extra data accordingly
                    action.Tag |= TAG_VALUEPLAYED;
                    break;
                }
            }

            return base.GetScoreForAction(action);
        }

        public override void OnRunSpecialAction(int tag, bool undo)
        {
            // Only tagged actions change the count, and an undo reverses it. While a move limit is
            // set, the base still counts every special action as a move.
            if ((tag & TAG_VALUEPLAYED) != 0)
            {
                // and perform necessary logic
                NumPlayed += undo ? -1 : 1;
            }

            base.OnRunSpecialAction(tag, undo);
        }

        public override bool IsGameWon()
        {
            if (CardSupply.IsWaitingForAds)
                return false;

            // redeal until you reach the goal
            if (CheckWin() && !CardSupply.WaitingForAnimation && NumberPlayed < NumToPlay)
                Deal();

            return NumPlayed >= NumToPlay && !CardSupply.WaitingForAnimation;
        }

        public override CardOp GetHint(bool cycle = false)
        {
            List<CardOp> hints = new List<CardOp>();

            //find the card value on tableau
            var strings = new List<string>();
            strings.Add("CHALLENGE");
            // The loop does not stop at the first match. Every tableau top with the value adds its
            // Sequence, in order from pile 27 down to 0.
            for (var i = 27; i >= 0; i--)
            {
                var tab = CardSupply.GetPile("Tableau" + i);
                if (!tab.Empty && tab.Top.Value == ValueToPlay)
                {
                    var card = tab.Top;
                    strings.Add(card.Sequence.ToString());
                }
            }

            // If only the "CHALLENGE" entry is present, nothing matched, and a fresh CardOp is
            // returned instead.
            if (strings.Count > 1)
            {
                var option = new CardOp(CardSupply);
                option.Parse(strings.ToArray(), 0);
                hints.Add(option);
            }

            return hints.Count > 0 ? hints[0] : new CardOp(CardSupply);
        }
    }
}
