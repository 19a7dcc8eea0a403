// Stand-in for the game's unit figure prefabs: a rider on its mount, whose death clip lets the mount run off riderless.
using System.Collections.Generic;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.Animation.Special;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EnginePlayer
{
    public static class UnitFigures
    {
        // The faction's rider (added to its units the first time): a mounted unit with its figure.
        public static TroopReference Rider(FactionLookup factions, int factionIndex)
        {
            FactionDefinition faction = (FactionDefinition)factions.GetFaction(factionIndex);
            int index = faction.Units.FindIndex(x => x.Vanilla.NameKey.EndsWith("/Rider/Name"));
            if (index < 0)
            {
                index = faction.Units.Count;
                faction.Units.Add(new FactionUnitEntry { Vanilla = new UnitDefinition(factionIndex, index, "Rider", faction.LanguageKey), Visuals = new UnitVisualDefinition { Prefab = RiderFigure() } });
            }
            return new TroopReference(factionIndex, index, 0, default);
        }

        // The rider's sprites stand and idle; the mount below them shows only once the death clip's third frame throws the rider.
        private static GameObject RiderFigure()
        {
            var figure = new GameObject("RiderFigure", false, null, SceneManager.AssetStore);
            var animation = Scenes.Set(ScriptableObject.CreateInstance<SpriteAnimation>(), ("_clips", new List<SpriteAnimationClip>
            {
                new SpriteAnimationClip { Name = "Idle", Frames = new Sprite[4] },
                new SpriteAnimationClip { Name = "Death", Frames = new Sprite[6], Loop = false, Triggers = new[] { new SpriteAnimationClip.Trigger { Frame = 2, Name = "RiderFalls" } } },
            }));
            figure.AddComponent<SpriteAnimator>().Animation = animation;
            var mount = new GameObject("Mount", false, figure.transform, null);
            mount.AddComponent<SpriteRenderer>();
            mount.AddComponent<DeadRiderMountAnimation>();
            return figure;
        }
    }
}
