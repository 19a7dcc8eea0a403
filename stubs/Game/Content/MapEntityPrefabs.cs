// Stand-in for the game's map-object prefabs: the view prefabs (controllers, their nodes and art, animators) that the blueprints' view components hold, kept out of the scenes as assets.
using System.Linq;
using Fennelia.AtmosphereNS;
using SongsOfConquest.Client.Adventure.Map;
using SongsOfConquest.Client.Animation.Internal;
using SongsOfConquest.Client.Gates;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.NPC;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EnginePlayer
{
    public static class MapEntityPrefabs
    {
        // Gives the blueprint a view component holding the prefab.
        public static MapEntityBlueprint WithView(this MapEntityBlueprint blueprint, GameObject prefab)
        {
            blueprint.AddComponentBlueprint(new ViewComponent { _defaultPrefab = prefab });
            return blueprint;
        }

        // A town: its keep at level 1, towers from level 2, rubble while broken, a flag that waves once claimed, a dock for the add-on, a ground of each theme, lanterns lit at night, pennants by day and a few flowers scattered about.
        public static GameObject Town()
        {
            GameObject town = Root("Town", typeof(LevelController), typeof(IsBrokenController), typeof(ClaimedController), typeof(AddonController), typeof(GroundThemeController));
            // The keep's sprite leans toward the camera; its forge fire flickers.
            GameObject keep = Art(Node<LevelNode>(town, "Level1", ("_visibleAtLevels", new[] { 1 })), "Keep");
            keep.AddComponent<SpriteRenderer>();
            keep.AddComponent<Billboard>();
            keep.AddComponent<UnityEngine.Rendering.SpriteRendererShadows>();
            GameObject forge = new GameObject("Forge", false, keep.transform, null);
            forge.AddComponent<SpriteRenderer>();
            forge.AddComponent<SpriteFlicker>();
            Art(Node<LevelNode>(town, "Level2", ("_visibleAtLevels", new[] { 2, 3 })), "Towers");
            Art(Node<IsBrokenNode>(town, "Broken"), "Rubble").SetActive(false);
            SongsOfConquest.Client.View.Animation.SpriteAnimator flag = Flag(town);
            // Its streamer flutters at each gust of its waving flag.
            var streamer = new GameObject("Streamer", false, town.transform, null).AddComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>();
            streamer.Animation = Scenes.Set(ScriptableObject.CreateInstance<SongsOfConquest.Client.View.Animation.SpriteAnimation>(), ("_clips", new[] { ("Still", false), ("Flutter", false) }
                .Select(x => new SongsOfConquest.Client.View.Animation.SpriteAnimationClip { Name = x.Item1, Frames = Sprites("Streamer " + x.Item1, 2), FrameRate = 6f, Loop = x.Item2 }).ToList()));
            System.Type entryType = typeof(AnimationTriggerController).GetNestedType("AnimationEntry", System.Reflection.BindingFlags.NonPublic);
            object entry = System.Activator.CreateInstance(entryType, true);
            foreach ((string field, object value) in new (string, object)[] { ("TriggerAnimator", flag), ("PlayAnimator", streamer), ("TriggerName", "Gust"), ("ClipName", "Flutter") })
            {
                entryType.GetField(field).SetValue(entry, value);
            }
            var entries = System.Array.CreateInstance(entryType, 1);
            entries.SetValue(entry, 0);
            Scenes.Set(town.AddComponent<AnimationTriggerController>(), ("_entries", entries));
            // Its banners stand while a commander or troops hold its defence.
            Node<FortifiedBannerIndicator>(town, "Fortified");
            Art(Node<AddonNode>(town, "Addon"), "Dock");
            foreach (FactionTypes faction in new[] { FactionTypes.Arleon, FactionTypes.Barya })
            {
                // Each lies flat on the map whatever the camera's pitch.
                Node<GroundThemeNode>(town, "Ground" + faction, ("_factions", new[] { faction })).gameObject.AddComponent<ClientRuntime.Common.Effects.ForceFlat>();
            }
            GameObject lanterns = Art(Node<DayNightEnabler>(town, "NightLights", ("EnableOn", DayTime.Night)), "Lanterns");
            Scenes.Set(lanterns.AddComponent<LightFlicker>(), ("_light", lanterns.AddComponent<Light>()));
            Art(Node<DayNightEnabler>(town, "DayBanners", ("EnableOn", DayTime.Day)), "Pennants");
            ObjectPlacer flowers = Node<ObjectPlacer>(town, "Flowers", ("TintGradient", new Gradient()));
            for (int i = 0; i < 4; i++)
            {
                Art(flowers, "Flower");
            }
            return town;
        }

        // A claimable building with a flag, a smoke image, turning sails and a faded shadow.
        public static GameObject Mill()
        {
            GameObject mill = Root("Mill", typeof(ClaimedController));
            Flag(mill);
            Scenes.Set(Node<ImageAnimator>(mill, "Smoke"), ("_sprites", Sprites("Smoke", 2)), ("_clips", new[] { Clip("Smoke", 2) }));
            // Its sails: a sprite mesh turning through three frames.
            GameObject sails = Art(mill.transform, "Sails");
            sails.AddComponent<MeshFilter>();
            sails.AddComponent<MeshRenderer>();
            Scenes.Set(sails.AddComponent<SpriteMeshAnimator>(), ("_sprites", Sprites("Sails", 3)), ("_clips", new[] { Clip("Turn", 3) }));
            // Its mill race, the water scrolling by, and smoke puffs rising.
            GameObject race = Art(mill.transform, "Race");
            Scenes.Set(race.AddComponent<MaterialScroller>(), ("_material", race.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"))), ("_offset", new Vector2(0f, 0.5f)));
            Art(mill.transform, "Puff").AddComponent<SongsOfConquest.Client.Effects.ObjectFloater>();
            // Its water wheel turns a quarter round a second.
            Art(mill.transform, "Wheel").AddComponent<SongsOfConquest.Client.Effects.EffectRotation>().rotateVector = new Vector3(90f, 0f, 0f);
            // Its shadow, drawn unlit, half faded.
            Scenes.Set(mill.AddComponent<UnlitSpriteFader>(), ("Fade", 0.5f), ("_sprites", new[] { Node<SpriteMesh>(mill, "Shadow") }));
            return mill;
        }

        // An artifact market: its stalls rise with its team's count of marketplaces.
        public static GameObject Market()
        {
            GameObject market = Root("Market", typeof(MarketplaceLevelController));
            Art(Node<LevelNode>(market, "Stalls", ("_visibleAtLevels", new[] { 1, 2, 3, 4, 5 })), "Stall");
            return market;
        }

        // A library: its research node shows its scrolls once its team has the research the node asks for (none here).
        public static GameObject Library()
        {
            GameObject library = Root("Library", typeof(ResearchController));
            Art(Node<ResearchNode>(library, "Research"), "Scrolls");
            return library;
        }

        // A build site, filled with plots where its area is larger than its building's.
        public static GameObject BuildSite()
        {
            return Root("BuildSite", typeof(BuildSiteFiller));
        }

        // A shrine: its glow shows while the selected commander has not yet visited it.
        public static GameObject Shrine()
        {
            GameObject shrine = Root("Shrine", typeof(InteractableController));
            Art(Node<InteractableNode>(shrine, "Unvisited"), "Glow");
            return shrine;
        }

        // A gate in a wall: its doors turn about its rotation.
        public static GameObject Gate()
        {
            return Root("Gate", typeof(GateController));
        }

        // A siege's gate in battle: its doors open for a troop stepping onto it and close when it steps off.
        public static GameObject BattleGate()
        {
            return Root("BattleGate", typeof(BattleGateController));
        }

        // A spot where critters wander within a tile and a half: two pigs at level 1, one more at level 2. Its level controller stands below its context's root, so the
        // critters' node, further down, has its manager before the first level comes.
        public static GameObject CritterSpot()
        {
            GameObject spot = Root("CritterSpot", typeof(NPCInstaller));
            Scenes.Set(spot.GetComponent<NPCInstaller>(), ("_maxDistanceFromOrigin", 1.5f));
            GameObject critters = Art(spot.transform, "Critters");
            critters.AddComponent<LevelController>();
            Node<NPCLevelNode>(critters, "Pigs", ("_levelEntries", new[]
            {
                new NPCLevelNode.LevelEntry { types = new[] { NPCTypes.Pig, NPCTypes.Pig } },
                new NPCLevelNode.LevelEntry { types = new[] { NPCTypes.Pig } },
            }));
            return spot;
        }

        // The critters' looks: a pig that idles, sets off, trots at half a tile to a tile a second and stops, over five frames of its sheet.
        public static void Critters(object definition)
        {
            NPCAnimationDefinition Frames(int start, int length, bool looping) => new NPCAnimationDefinition { start = start, length = length, timer = new float2(0.5f, 1f), framerate = 6f, looping = looping };
            NPCAnimationDefinition idle = Frames(1, 2, true);
            Scenes.Set(definition, ("_pig", new NPCDefinition.AnimationSet
            {
                material = new Material(Shader.Find("Unlit/Texture")) { name = "Pig" },
                movementSpeed = new float2(0.5f, 1f),
                set = new NPCAnimationSetDefinition { idle1 = idle, idle2 = idle, special1 = idle, special2 = idle, special3 = idle, start = Frames(3, 1, false), move = Frames(4, 2, true), stop = Frames(3, 1, false) },
                sprites = Sprites("Pig", 5),
            }));
        }

        // The flag: its sprite animator plays the claimed clip ("On", waving) or the unclaimed one ("Off", hanging).
        private static SongsOfConquest.Client.View.Animation.SpriteAnimator Flag(GameObject parent)
        {
            var flag = new GameObject("Flag", false, parent.transform, null);
            // Waving, it raises a gust at its last frame.
            var clips = new[] { ("Off", 1), ("On", 3) }.Select(x => new SongsOfConquest.Client.View.Animation.SpriteAnimationClip { Name = x.Item1, Frames = Sprites("Flag " + x.Item1, x.Item2), FrameRate = 6f,
                Triggers = x.Item1 == "On" ? new[] { new SongsOfConquest.Client.View.Animation.SpriteAnimationClip.Trigger { Frame = 2, Name = "Gust" } } : new SongsOfConquest.Client.View.Animation.SpriteAnimationClip.Trigger[0] }).ToList();
            var animator = flag.AddComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>();
            animator.Animation = Scenes.Set(ScriptableObject.CreateInstance<SongsOfConquest.Client.View.Animation.SpriteAnimation>(), ("_clips", clips));
            flag.AddComponent<ClaimedAnimationNode>();
            // It flies the colour of the team that has claimed its object.
            flag.AddComponent<TeamColorController>();
            flag.AddComponent<ClaimedTeamColor>();
            return animator;
        }

        // The frames of a sheet, named by it and their number from 1.
        private static Sprite[] Sprites(string sheet, int count)
        {
            return Enumerable.Range(1, count).Select(i =>
            {
                Sprite sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
                sprite.name = sheet + " " + i;
                return sprite;
            }).ToArray();
        }

        // A looping clip of the first frames, six a second.
        private static Clip Clip(string name, int frames)
        {
            return Scenes.Set(new Clip(), ("_name", name), ("_loop", true), ("_frames", Enumerable.Range(0, frames).Select(i => Scenes.Set(new Frame(), ("_index", i))).ToArray()));
        }

        private static GameObject Root(string name, params System.Type[] components)
        {
            var root = new GameObject(name, false, null, SceneManager.AssetStore);
            foreach (System.Type type in components)
            {
                root.AddComponent(type);
            }
            return root;
        }

        private static T Node<T>(GameObject parent, string name, params (string Field, object Value)[] values) where T : Component
        {
            return Scenes.Set(new GameObject(name, false, parent.transform, null).AddComponent<T>(), values);
        }

        private static GameObject Art(Component node, string name)
        {
            return new GameObject(name, false, node.transform, null);
        }
    }
}
