/*
 * Builds a test menu of five dropdowns, each choosing either "Empty" or any unit from every
 * faction, and places the chosen adventure prefabs together at the scene origin. The installer
 * supplies the serialized settings and builds the controller eagerly, since its constructor does
 * all the setup. Selections are saved to PlayerPrefs under one key per slot and restored on the
 * next run. Any dropdown change saves its value and calls Refresh, which destroys every spawned
 * object and spawns all five slots again.
 */
using Client.Settings;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Rasterize;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace TMP
{
    public class HostilesPlaygroundControllerInstaller : MonoInstaller<HostilesPlaygroundControllerInstaller>
    {
        public HostilesPlaygroundController.Settings Settings;

        public override void InstallBindings()
        {
            Container.Bind<HostilesPlaygroundController.Settings>().FromInstance(Settings).AsSingle();
            Container.BindInterfacesAndSelfTo<HostilesPlaygroundController>().AsSingle().NonLazy();
        }

    }
    public class HostilesPlaygroundController
    {
        /// <summary>
        /// The slot index is appended, so slot 2 is stored under "hostileplayground.dropdown2".
        /// </summary>
        private const string DROPDOWN_SAVE_STRING = "hostileplayground.dropdown";

        [Serializable]
        public class Settings
        {
            public UITransform MenuContainer;
        }

        private Settings _settings;
        private IFactionLookup _factionLookup;
        private ILocalizationHandler _localization;
        private IMenuFactoryCollection _menuFactory;
        private INeutralArmySettings _neutralArmySettings;
        private List<GameObject> _prefabs;
        private Transform _instantiatedPrefabContainer;

        /// <summary>
        /// The constructor builds this many dropdowns, and Refresh reads the same number of them
        /// from _dropdowns.
        /// </summary>
        private int _numUnits = 5;
        private List<IUIDropdown> _dropdowns = new List<IUIDropdown>();
        private List<GameObject> _instantiatedPrefabs = new List<GameObject>();

        public HostilesPlaygroundController(Settings settings, IFactionLookup factionLookup, ILocalizationHandler localization, IMenuFactoryCollection menuFactory, INeutralArmySettings neutralArmySettings)
        {
            _settings = settings;
            _factionLookup = factionLookup;
            _localization = localization;
            _menuFactory = menuFactory;
            _neutralArmySettings = neutralArmySettings;

            for (int i = 0; i < _numUnits; i++)
            {
                CreateUnitDropdown(i);
            }

            // Every spawned prefab is parented to this container at the origin, so all slots
            // overlap at one point.
            _instantiatedPrefabContainer = new GameObject("Container").transform;
            _instantiatedPrefabContainer.position = Vector3.zero;

            for (int i = 0; i < _dropdowns.Count; i++)
            {
                // With nothing saved, PlayerPrefs.GetInt returns 0, which selects "Empty".
                _dropdowns[i].DropdownValue = PlayerPrefs.GetInt(DROPDOWN_SAVE_STRING + i.ToString());
            }

            _menuFactory.CreateText(_settings.MenuContainer, "Note! NeutralArmySettings");
            Refresh();
        }

        /// <summary>
        /// The options list and _prefabs are filled in the same order, so a dropdown value indexes
        /// the matching prefab. Index 0 is "Empty", and then units follow faction by faction: if
        /// faction 0 has two units, value 3 is the first unit of faction 1.
        /// </summary>
        private void CreateUnitDropdown(int index)
        {
            IUIDropdown dropdown;
            var options = new List<UIDropdown.Option>();

            // _prefabs is rebuilt on each call, so the list left after the last dropdown is the
            // one Refresh indexes.
            _prefabs = new List<GameObject>();

            _prefabs.Add(new GameObject("Empty"));
            options.Add(new UIDropdown.Option("Empty"));

            for (int i = 0; i < _factionLookup.FactionCount; ++i)
            {
                var faction = _factionLookup.GetFaction(i);
                var unitCount = _factionLookup.GetUnitCount(faction.FactionIndex);

                for (int j = 0; j < unitCount; ++j)
                {
                    var unitDefinition = _factionLookup.GetUnit(faction.FactionIndex, j);
                    var visualDefinition = _factionLookup.GetUnitVisualDefinition(faction.FactionIndex, j);

                    options.Add(new UIDropdown.Option(_localization.GetText(unitDefinition.NameKey)));
                    _prefabs.Add(visualDefinition.AdventurePrefab);
                }
            }

            // The lambda captures index, so each dropdown saves under its own slot key before the
            // spawn is redone.
            dropdown = _menuFactory.CreateDropdown(_settings.MenuContainer, (index + 1).ToString(), string.Empty, options, 0, value =>
            {
                PlayerPrefs.SetInt(DROPDOWN_SAVE_STRING + index.ToString(), value);
                Refresh();
            });

            _dropdowns.Add(dropdown);
        }

        private void Refresh()
        {
            // Every earlier spawn is destroyed first, so one change to a dropdown redoes all five
            // slots.
            foreach (var instantiatedPrefab in _instantiatedPrefabs)
            {
                UnityEngine.Object.Destroy(instantiatedPrefab);
            }
            _instantiatedPrefabs.Clear();

            for (int i = 0; i < _numUnits; i++)
            {
                int dropdownValue = _dropdowns[i].DropdownValue;
                var instantiatedPrefab = UnityEngine.Object.Instantiate(_prefabs[dropdownValue], Vector3.zero, Quaternion.identity, _instantiatedPrefabContainer);

                var spriteAnimator = instantiatedPrefab.GetComponent<SpriteAnimator>();
                if (spriteAnimator != null)
                {
                    // Slot 0 gets sorting order 0 and slot 4 gets -4, so each slot has its own
                    // order while they share a position.
                    spriteAnimator.SortingOrder = -i;
                    // The slot index is passed along, and only prefabs that have a SpriteAnimator
                    // get the neutral army settings.
                    CommanderViewMonoContainer.Pool.ApplyNeutralArmySettings(instantiatedPrefab, i, _neutralArmySettings);
                }

                _instantiatedPrefabs.Add(instantiatedPrefab);
            }
        }
    }
}
