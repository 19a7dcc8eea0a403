/*
 * The states a scene loader can report, including a pending finishing step.
 */
namespace SongsOfConquest.Client.Menu.Loading
{
    public enum SceneLoaderState
    {
        Inactive,
        InProgress,
        NeedFinishingStep,
        LoadedSuccessfully,
    }
}
