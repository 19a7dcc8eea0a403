namespace SongsOfConquest.Client.Adventure
{
    // Why the human controller refused a move order.
    public enum DeniedMoveReason
    {
        OutOfMoves,
        BattlefieldOccupied,
        NotYourTurn,
        NoPath,
        Unexplored
    }
}
