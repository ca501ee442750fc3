using System;

namespace Torrarex.CardLogic
{
    public delegate void OnBonusEffectEventHandler(object sender, BonusEffectEventArgs e);

    /// <summary>
    /// A bonus for the screen to animate: the op that earned it, its points and extra details.
    /// </summary>
    public class BonusEffectEventArgs : EventArgs
    {
        public BonusEffectEventArgs(CardOp op, int points, string[] args)
        {
            Op = op;
            Points = points;
            Args = args;
        }

        public CardOp Op { get; private set; }
        public int Points { get; private set; }
        public string[] Args { get; private set; }
    }
}
