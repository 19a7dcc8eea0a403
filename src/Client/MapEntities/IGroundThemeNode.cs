namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Declares setting the faction that a ground theme node follows.
    /// </summary>
    public interface IGroundThemeNode
    {
        void SetFaction(FactionTypes faction);
    }
}
