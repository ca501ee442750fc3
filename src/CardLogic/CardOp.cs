using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrarex.CardLogic
{
    /// <summary>
    /// One step of a CardAction: a move of cards between piles, or a record such as a deal or an
    /// option that moves no card.
    /// </summary>
    public class CardOp
    {
        public enum Op
        {
            NONE, MOVE, DEAL, OPTION, CHALLENGE, NEXT, EXIT, TIP_TAKEN, DYNAMIC_OPTION_ADD, WILD_CARD_ADD,
            TOTAL_EXTRA_DEAL, LifeNow, NoBonusForThisMove
        }

        public enum eMoveParams { Start, Finish, Number }

        public enum eDealParams { Left }

        /// <summary>
        /// Each token an op starts with, its opcode and how many tokens follow it; -1 takes all the
        /// remaining tokens.
        /// </summary>
        private static readonly Dictionary<string, Tuple<Op, int>> Tokens = new Dictionary<string, Tuple<Op, int>>
        {
            { "MOVE", Tuple.Create(Op.MOVE, 3) },
            { "OPTION", Tuple.Create(Op.OPTION, 2) },
            { "DEAL", Tuple.Create(Op.DEAL, 1) },
            { "TotalExtraDeal", Tuple.Create(Op.TOTAL_EXTRA_DEAL, 1) },
            { "WildCardAdd", Tuple.Create(Op.WILD_CARD_ADD, 0) },
            { "CHALLENGE", Tuple.Create(Op.CHALLENGE, -1) },
            { "NEXT", Tuple.Create(Op.NEXT, 0) },
            { "EXIT", Tuple.Create(Op.EXIT, 0) },
            { "TIP_TAKEN", Tuple.Create(Op.TIP_TAKEN, 0) },
        };

        private readonly Supply _supply;

        public CardOp(Supply supply)
        {
            _supply = supply;
            Params = new string[0];
        }

        public Op Opcode { get; private set; }

        /// <summary>
        /// The tokens that followed the opcode.
        /// </summary>
        internal string[] Params { get; private set; }

        /// <summary>
        /// Reads one op from tokens[index] and returns the index after it.
        /// </summary>
        public int Parse(string[] tokens, int index = 0)
        {
            Tuple<Op, int> entry;
            if (!Tokens.TryGetValue(tokens[index], out entry))
                throw new FormatException("Unknown card op: " + tokens[index]);

            int count = entry.Item2 < 0 ? tokens.Length - index - 1 : entry.Item2;
            if (index + 1 + count > tokens.Length)
                throw new FormatException(tokens[index] + " needs " + count + " parameters");

            Opcode = entry.Item1;
            Params = tokens.Skip(index + 1).Take(count).ToArray();
            return index + 1 + count;
        }

        /// <summary>
        /// A MOVE's start or finish pile; null for other ops.
        /// </summary>
        public Pile GetPile(eMoveParams param)
        {
            return Opcode == Op.MOVE ? _supply.GetPile(Params[(int)param]) : null;
        }

        /// <summary>
        /// A MOVE's card count; 0 for other ops.
        /// </summary>
        public int GetNumber(eMoveParams param)
        {
            return Opcode == Op.MOVE ? int.Parse(Params[(int)param]) : 0;
        }

        /// <summary>
        /// The seed of an OPTION or DEAL op, its last parameter.
        /// </summary>
        public string GetDeck(eDealParams param)
        {
            return Opcode == Op.OPTION || Opcode == Op.DEAL ? Params[Params.Length - 1] : null;
        }

        /// <summary>
        /// A MOVE takes the top Number cards of Start, keeping their order, onto Finish; an OPTION
        /// sets the supply's option. The other ops are records and change nothing.
        /// </summary>
        internal void Run()
        {
            if (Opcode == Op.MOVE)
                MoveCards(GetPile(eMoveParams.Start), GetPile(eMoveParams.Finish));
            else if (Opcode == Op.OPTION)
                _supply.SetOption(Params[0], Params[1]);
        }

        /// <summary>
        /// Puts a MOVE's cards back on its start pile.
        /// </summary>
        internal void Undo()
        {
            if (Opcode == Op.MOVE)
                MoveCards(GetPile(eMoveParams.Finish), GetPile(eMoveParams.Start));
        }

        private void MoveCards(Pile from, Pile to)
        {
            int number = GetNumber(eMoveParams.Number);
            foreach (var card in from.GetCards().GetRange(from.Count - number, number))
                to.AddNew(card);
        }

        public override bool Equals(object obj)
        {
            var other = obj as CardOp;
            return other != null && other.Opcode == Opcode && other.Params.SequenceEqual(Params);
        }

        public override int GetHashCode()
        {
            int hash = (int)Opcode;
            foreach (var param in Params)
                hash = hash * 31 + param.GetHashCode();
            return hash;
        }
    }
}
