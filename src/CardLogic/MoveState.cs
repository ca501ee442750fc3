namespace Torrarex.CardLogic
{
    /// <summary>
    /// What the screen should do next, as an authority's CurrentMoveState reports it.
    /// </summary>
    public enum MoveState
    {
        Blocked, AutoDeal, NoMoreMoves, Loss, InProgress
    }
}
