using System;

namespace Torrarex.CardLogic
{
    public delegate void OnTipEventHandler(object sender, TipEventArgs e);

    /// <summary>
    /// Names the tip the screen should show, such as "Tips_TriPeaks_InvalidMove".
    /// </summary>
    public class TipEventArgs : EventArgs
    {
        public TipEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
