using System;
using System.Collections.Generic;

namespace Torrarex.CardLogic
{
    /// <summary>
    /// A player's move or a record in a game's log: ops that run together and are undone together.
    /// </summary>
    public class CardAction
    {
        private readonly Supply _supply;

        public CardAction(Supply supply)
        {
            _supply = supply;
            Ops = new List<CardOp>();
        }

        public List<CardOp> Ops { get; private set; }

        /// <summary>
        /// Bits the authority keeps with the action while scoring it.
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// The score the action earned when the supply ran it, so that an undo takes it off.
        /// </summary>
        internal int Score { get; set; }

        private int _undoCount;

        /// <summary>
        /// Reads the ops in the tokens; BEGIN and END only bracket them.
        /// </summary>
        public void Parse(string[] tokens)
        {
            int index = 0;
            while (index < tokens.Length)
            {
                if (tokens[index] == "BEGIN" || tokens[index] == "END")
                {
                    index++;
                    continue;
                }
                var op = new CardOp(_supply);
                index = op.Parse(tokens, index);
                Ops.Add(op);
            }
        }

        /// <summary>
        /// An action of one op.
        /// </summary>
        public static CardAction Parse(Supply supply, string opcode, params string[] args)
        {
            var tokens = new List<string> { opcode };
            tokens.AddRange(args);
            var action = new CardAction(supply);
            action.Parse(tokens.ToArray());
            return action;
        }

        /// <summary>
        /// Runs each BEGIN ... END group of the script as one action.
        /// </summary>
        public static void RunActions(Supply supply, string script)
        {
            var group = new List<string>();
            foreach (var token in script.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                group.Add(token);
                if (token == "END")
                {
                    var action = new CardAction(supply);
                    action.Parse(group.ToArray());
                    action.Run();
                    group.Clear();
                }
            }
        }

        /// <summary>
        /// Runs the ops in order, with no rule, score or log: Supply.DoAction adds those.
        /// </summary>
        public void Run()
        {
            foreach (var op in Ops)
                op.Run();
        }

        /// <summary>
        /// Undoes the ops, last first, and counts the undo.
        /// </summary>
        internal void Undo()
        {
            for (int i = Ops.Count - 1; i >= 0; i--)
                Ops[i].Undo();
            _undoCount++;
        }

        /// <summary>
        /// True when running the action would move no card.
        /// </summary>
        public bool IsNoop()
        {
            return Ops.TrueForAll(op => op.Opcode == CardOp.Op.MOVE &&
                (op.GetNumber(CardOp.eMoveParams.Number) == 0 ||
                 op.GetPile(CardOp.eMoveParams.Start) == op.GetPile(CardOp.eMoveParams.Finish)));
        }

        public int GetActionUndoCount()
        {
            return _undoCount;
        }
    }
}
