using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Client.UI
{
    // Sprite tags that put the troop icon into a text.
    public static class UITextMeshExtensions
    {
        public static string AppendTroopIcon(string text)
        {
            return text + "<sprite name=\"Troop\">";
        }
    }

    // Sprite tags that put a resource's icon into a text.
    public static class UITextMeshIconUtilities
    {
        public static string AppendResourceSprite(string text, ResourceType type)
        {
            return text + "<sprite name=\"" + type + "\">";
        }
    }
}
