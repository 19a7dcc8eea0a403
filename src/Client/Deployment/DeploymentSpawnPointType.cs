namespace SongsOfConquest.Client.Deployment
{
    /// <summary>
    /// The type of spawn points that a deployment map can have.
    /// Currently either the default spawn point type or the defence spawn point type.
    /// </summary>
    public enum DeploymentSpawnPointType
    {
        /// <summary>
        /// Explicit values are spaced apart, so they should stay stable if they are stored.
        /// </summary>
        Default = 10,
        Defence = 20
    }
}
