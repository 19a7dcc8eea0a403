/*
 * Repairs a SaveGameMetadata on its own, without the adventure state.
 */
namespace SongsOfConquest.Common
{
    public interface IMetadataRepairer
    {
        void Repair(SaveGameMetadata metadata);
    }
}
