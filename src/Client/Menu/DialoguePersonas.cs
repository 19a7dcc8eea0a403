using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public enum DynamicPortraitLoaderType
    {
        Commander,
        Troop,
        MapEntity,
        Sprite
    }

    // A map entity's picture as a dialogue portrait: the sprite, where it is pinned and how large.
    public struct MapEntityPortrait
    {
        public Sprite sprite;
        public Vector2 pivot;
        public float scale;
    }

    // Loads the portrait of one speaker of a dialogue, of the kind Type says.
    public interface IDynamicPortraitLoader
    {
        DynamicPortraitLoaderType Type { get; }

        Async<Sprite> LoadCommander();
        Async<UISpriteAnimator> LoadTroop(Transform parent, bool wielderIndependent);
        Async<MapEntityPortrait> LoadMapEntity();
        Async<Sprite> LoadSprite();
    }

    // Who says a dialogue line: name, colours, portrait and where on the map they stand.
    public class PersonaInformationPayload
    {
        public string Name;
        public Color Color = Color.white;
        public int ColorIndex;
        public IDynamicPortraitLoader Portrait;
        public Vector3 WorldPosition;
    }

    public interface IDialoguePersonaManager
    {
        Async<PersonaInformationPayload> GetPersonaInformation(DialogueInteractionPayload interactionPayload, DialogueDefinitionEntry entry);
    }

    // Names each speaker after its persona; no portrait is known for a persona here.
    public class DialoguePersonaManager : IDialoguePersonaManager
    {
        private readonly ILocalizationHandler _localization;

        public DialoguePersonaManager(ILocalizationHandler localization)
        {
            _localization = localization;
        }

        public Async<PersonaInformationPayload> GetPersonaInformation(DialogueInteractionPayload interactionPayload, DialogueDefinitionEntry entry)
        {
            string name = entry.HeaderType == DialogueHeaderType.NoName
                ? string.Empty
                : _localization.GetText(string.IsNullOrEmpty(entry.Header) ? "Dialogue/Persona/" + entry.Person : entry.Header);
            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload { Name = name });
        }
    }
}
