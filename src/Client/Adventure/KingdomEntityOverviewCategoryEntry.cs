/*
 * Builds one category row of the kingdom overview. The row has a header naming a town, or a
 * generic claimed heading when no town is given, plus the town's upgrade level and the summed
 * income of the town and its children. Below that comes one pooled sub-row per group of children
 * that share blueprint and level. SetCategory drives all of this and needs Initialize to have run
 * first, since Initialize creates the pool. Selections made in a sub-row are forwarded through
 * OnSelectedEntity, and clicking the header moves the camera to the stored parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class KingdomEntityOverviewCategoryEntry : MonoBehaviour
    {
        [SerializeField]
        private KingdomEntityOverviewClaimedEntry _claimedEntryPrefab;
        [SerializeField]
        private Transform _incomeEntryParent;
        [SerializeField]
        private UITextMesh _categoryText;
        [SerializeField]
        private UITextMesh _upgradeText;
        [SerializeField]
        private UITextMesh _goldIncomeText;
        [SerializeField]
        private UITextMesh _stoneIncomeText;
        [SerializeField]
        private UITextMesh _woodIncomeText;
        [SerializeField]
        private UITextMesh _glimmerWeaveIncomeText;
        [SerializeField]
        private UITextMesh _ancientAmberIncomeText;
        [SerializeField]
        private UITextMesh _celestialOreIncomeText;
        [SerializeField]
        private UIImage _goldIncomeIcon;
        [SerializeField]
        private UIImage _stoneIncomeIcon;
        [SerializeField]
        private UIImage _woodIncomeIcon;
        [SerializeField]
        private UIImage _glimmerWeaveIncomeIcon;
        [SerializeField]
        private UIImage _ancientAmberIncomeIcon;
        [SerializeField]
        private UIImage _celestialOreIncomeIcon;

        [Inject]
        private DiContainer _container;
        [Inject]
        private ILocalizationHandler _localization;
        [Inject]
        private ICameraController _cameraController;
        [Inject]
        private ICartographyConverter _converter;

        public event Action OnSelectedEntity;

        /// <summary>
        /// Pool of sub-rows parented under _incomeEntryParent. It is created in Initialize, so it
        /// stays null until injection has run, which is why OnDestroy uses the null-conditional.
        /// </summary>
        private SimpleGameObjectPool<KingdomEntityOverviewClaimedEntry> _entryPool;

        /// <summary>
        /// Town shown in the header, kept for header clicks. It is null for the claimed category,
        /// so clicking that header does nothing.
        /// </summary>
        private IMapEntity _parent;

        [Inject]
        private void Initialize()
        {
            _entryPool = new SimpleGameObjectPool<KingdomEntityOverviewClaimedEntry>(_claimedEntryPrefab, _incomeEntryParent, _container);
            _categoryText.OnClickedInside += HandleCategoryTextClicked;
        }

        private void OnDestroy()
        {
            _entryPool?.DespawnAll();
            _parent = null;
            _categoryText.OnClickedInside -= HandleCategoryTextClicked;
        }

        private void OnDisable()
        {
            // Drops every subscriber, including the handler the menu adds each time it fills this
            // row, so handlers do not pile up across openings.
            OnSelectedEntity = null;
        }

        public void SetCategory(IMapEntity parent, IEnumerable<IMapEntity> children, out Selectable firstSelectable)
        {
            _parent = parent;

            firstSelectable = null;

            // set category
            if (parent != null)
            {
                // With a custom name, the header reads as the custom name, a dash, then the
                // blueprint name.
                if(parent.TryGetCustomNameKey(out var customNameKey))
                {
                    _categoryText.Text = $"{_localization.GetText(customNameKey).Sand()} – {_localization.GetText(parent.NameKey)}";
                }
                else
                {
                    _categoryText.Text = _localization.GetText(parent.NameKey);
                }
                // A town header expects an ILevelComponent. Its level and maximum are passed as a
                // tuple to the localized upgrade string.
                var levelComponent = parent.GetComponent<ILevelComponent>();
                var upgradeCount = (levelComponent.Level, levelComponent.MaxLevel);
                _upgradeText.Text = _localization.GetText("Adventure/KingdomTroopOverview/TownUpgrades", upgradeCount);
            }
            else
            {
                // The claimed category has no town, so it gets a fixed heading and no upgrade
                // text.
                _categoryText.Text = _localization.GetText("Adventure/KingdomEntityOverview/Category/Claimed");
                _upgradeText.Text = string.Empty;
            }

            // set income texts
            SetIncomeTexts(parent, children);

            // Clears sub-rows from a previous call before new ones are spawned for this data.
            _entryPool.DespawnAll();

            // Children with the same blueprint and level share one sub-row. For example, three
            // level-1 and one level-2 entity of one blueprint make two sub-rows holding three and
            // one entities. Every group has at least one element, which SetEntity's First() relies
            // on.
            var groupedChildren = children.GroupBy(x =>
            {
                var level = x.GetLevel();
                return (x.BlueprintId, level);
            });

            foreach (var child in groupedChildren)
            {
                var entry = _entryPool.Spawn();
                // Each new sub-row is moved to the top, so groups appear in reverse of the order
                // GroupBy yields them.
                entry.transform.SetAsFirstSibling();
                entry.SetEntity(child.ToArray());
                entry.OnSelectedEntity += HandleEntrySelectedEntity;

                // firstSelectable becomes the button of the first group spawned, which after the
                // reordering is the bottom-most sub-row. It stays null when there are no children.
                if (firstSelectable == null)
                {
                    firstSelectable = entry.Button.GetSelectable();
                }
            }
        }

        private void HandleEntrySelectedEntity()
        {
            OnSelectedEntity?.Invoke();
        }

        private void SetIncomeTexts(IMapEntity parent, IEnumerable<IMapEntity> children)
        {
            // All six resources start at zero, so every text is set even with no income, and the
            // indexer in GetIncomeFromEntity finds each key. A resource type outside these six
            // would throw KeyNotFoundException.
            var dict = new Dictionary<ResourceType,int>
            {
                {ResourceType.Gold, 0},
                {ResourceType.Wood, 0},
                {ResourceType.Stone, 0},
                {ResourceType.AncientAmber, 0},
                {ResourceType.GlimmerWeave, 0},
                {ResourceType.CelestialOre, 0},
            };

            // The claimed category passes a null parent, so only its children count.
            if(parent != null)
            {
                GetIncomeFromEntity(parent, dict);
            }

            foreach(var child in children)
            {
                GetIncomeFromEntity(child, dict);
            }

            SetIncomeText(_goldIncomeText, _goldIncomeIcon, dict[ResourceType.Gold]);
            SetIncomeText(_stoneIncomeText, _stoneIncomeIcon, dict[ResourceType.Stone]);
            SetIncomeText(_woodIncomeText, _woodIncomeIcon, dict[ResourceType.Wood]);
            SetIncomeText(_glimmerWeaveIncomeText, _glimmerWeaveIncomeIcon, dict[ResourceType.GlimmerWeave]);
            SetIncomeText(_ancientAmberIncomeText, _ancientAmberIncomeIcon, dict[ResourceType.AncientAmber]);
            SetIncomeText(_celestialOreIncomeText, _celestialOreIncomeIcon, dict[ResourceType.CelestialOre]);
        }

        /// <summary>
        /// Always prefixes a plus sign. For example, 0 shows as "+0" in the quaternary colour with
        /// the icon at half alpha, while 5 shows as "+5" in the primary colour at full alpha.
        /// </summary>
        private void SetIncomeText(UITextMesh textMesh, UIImage icon, int amount)
        {
            textMesh.Text = $"+{amount}";

            if (amount == 0)
            {
                textMesh.FontColor = FontColor.TextQuaternary;
                icon.Alpha = 0.5f;
            }
            else
            {
                icon.Alpha = 1f;
                textMesh.FontColor = FontColor.TextPrimary;
            }
        }

        /// <summary>
        /// Adds the entity's current income for each resource to the running totals; entities
        /// without an IIncomeGeneratorComponent add nothing. It changes dictToFill in place, since
        /// the in modifier only fixes the reference.
        /// </summary>
        private void GetIncomeFromEntity(IMapEntity entity, in Dictionary<ResourceType, int> dictToFill)
        {
            if(entity.TryGetComponent<IIncomeGeneratorComponent>(out var income))
            {
                foreach(var resource in income.GetCurrentIncome().Resources)
                {
                    var current = dictToFill[resource.Type];
                    dictToFill[resource.Type] = current + resource.Amount;
                }
            }
        }

        private void HandleCategoryTextClicked(Vector2 _)
        {
            if (_parent != null)
            {
                _cameraController.MoveToPosition(_converter.PointToWorld(_parent.Position.ToInt2()).ToVector3(), isMovingFromRight: false);
            }
        }
    }
}
