namespace Torrarex.CardLogic
{
    /// <summary>
    /// A board as the player sees it: a deck seed and the script that lays its cards out.
    /// </summary>
    public class DealData
    {
        public DealData(string seed, string script)
        {
            Seed = seed;
            Script = script;
        }

        public string Seed { get; private set; }
        public string Script { get; private set; }
    }
}
