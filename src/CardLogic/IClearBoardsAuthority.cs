namespace Torrarex.CardLogic
{
    /// <summary>
    /// A daily challenge won by clearing a number of boards.
    /// </summary>
    public interface IClearBoardsAuthority
    {
    }
}
