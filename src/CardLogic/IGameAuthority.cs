namespace Torrarex.CardLogic
{
    /// <summary>
    /// The rules a Supply consults when a player's action is run or undone.
    /// </summary>
    public interface IGameAuthority
    {
        bool IsActionAllowed(CardAction action, bool triggerTips);
        int GetScoreForAction(CardAction action);
        void OnRunAction(CardAction action, bool undo, bool triggerTips);
        void OnRunSpecialAction(int tag, bool undo);
    }
}
