namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Declares a level change that receives both the old and the new level.
    /// </summary>
    public interface ILevelNode
    {
        void SetLevel(int oldLevel, int newLevel);
    }
}
