namespace Torrarex.CardLogic
{
    /// <summary>
    /// The screen's card animations. The screen hands one in through Supply.CardAnimator.
    /// </summary>
    public interface ICardAnimator
    {
        void BeginShuffleAnimation();
    }
}
