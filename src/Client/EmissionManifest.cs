/*
 * Holds one editable animation curve per emission category and exposes them to dependency
 * injection as a single IEmissionManifest instance. The installer binds the serialized nested
 * object itself, so injected consumers read whatever curves the asset holds. GetEmission picks the
 * curve for a category through a switch and evaluates it at the given time. An EmissionType
 * without a case throws NotImplementedException.
 */
using Fennelia.AtmosphereNS;
using Fennelia.Utilities;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    [CreateAssetMenu(fileName = "DayNightEmissionSettings", menuName = "Commanders/Settings/DayNight Emission Settings")]
    public class EmissionManifest : ScriptableObjectInstaller<EmissionManifest>
    {
        public override void InstallBindings() => Install(Container);

        /// <summary>
        /// This is separate from InstallBindings so another container can be given the same bound
        /// instance. AsSingle keeps one shared manifest per container.
        /// </summary>
        public void Install(DiContainer container) => container.Bind<IEmissionManifest>().FromInstance(_manifest).AsSingle();

        /// <summary>
        /// Initialized inline so a newly created asset starts with a manifest whose curves are all
        /// flat at 1.
        /// </summary>
        [SerializeField] SerializableEmissionManifest _manifest = new SerializableEmissionManifest();
        /// <summary>
        /// Invokes the Atmosphere time-changed event when it has subscribers, without changing any
        /// value here.
        /// </summary>
        void RuntimeRefresh() => Atmosphere.onTimeChanged?.Invoke();

        [Serializable]
        public class SerializableEmissionManifest : IEmissionManifest
        {
            /// <summary>
            /// Each default curve is a straight line from (0, 1) to (1, 1), so until it is edited a
            /// category evaluates to 1 across that range. For example, GetEmission(Gold, 0.3)
            /// returns 1.
            /// </summary>
            [SerializeField] AnimationCurve _openFlame = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _windowLight = AnimationCurve.Linear(0, 1, 1, 1);

            [SerializeField] AnimationCurve _gold = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _celestialOre = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _ancientAmber = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _glimmerWeave = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _gemStones = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _silver = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _eyes = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _radioActive = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _magic = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _chaos = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _order = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _destruction = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _creation = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _arcana = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _lantern = AnimationCurve.Linear(0, 1, 1, 1);
            [SerializeField] AnimationCurve _lava = AnimationCurve.Linear(0, 1, 1, 1);

            /// <summary>
            /// Maps each category to its curve field. A new EmissionType value needs both a field
            /// and a case here, or GetEmission throws for it.
            /// </summary>
            AnimationCurve GetCurve(EmissionType type)
            {
                switch (type)
                {
                    case EmissionType.OpenFlame: return _openFlame;
                    case EmissionType.WindowLight: return _windowLight;
                    case EmissionType.Gold: return _gold;
                    case EmissionType.CelestialOre: return _celestialOre;
                    case EmissionType.AncientAmber: return _ancientAmber;
                    case EmissionType.GlimmerWeave: return _glimmerWeave;
                    case EmissionType.GemStones: return _gemStones;
                    case EmissionType.Silver: return _silver;
                    case EmissionType.Eyes: return _eyes;
                    case EmissionType.RadioActive: return _radioActive;
                    case EmissionType.Magic: return _magic;
                    case EmissionType.Chaos: return _chaos;
                    case EmissionType.Order: return _order;
                    case EmissionType.Destruction: return _destruction;
                    case EmissionType.Creation: return _creation;
                    case EmissionType.Arcana: return _arcana;
                    case EmissionType.Lantern: return _lantern;
                    case EmissionType.Lava: return _lava;
                    default: throw new NotImplementedException("Missing implementation for " + type.ToString());
                }
            }

            /// <summary>
            /// The time is passed straight to AnimationCurve.Evaluate, so its meaningful range
            /// follows the curve's keys, which default to 0 through 1.
            /// </summary>
            public float GetEmission(EmissionType type, float time) => GetCurve(type).Evaluate(time);
        }
    }
}
