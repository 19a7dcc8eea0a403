/*
 * Holds one prefab reference for each kind of details widget and registers a Zenject factory for
 * each of them. Every binding in InjectFactoriesInto makes a new instance of the assigned prefab
 * and hands back its component through the matching interface. Each binding is also limited with
 * WhenInjectedInto<T>, so only T receives these factories and other consumers in the same
 * container get none. DetailsDrawer.Install calls it with DetailsDrawerFactory as T. The prefab
 * fields must be assigned on the asset before InjectFactoriesInto runs, because each field's value
 * is passed into its binding at that moment.
 */
using SongsOfConquest.Common.Details;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Lets a manifest asset be created from Unity's Create menu, so the prefab references can be
    /// assigned in the inspector.
    /// </summary>
    [CreateAssetMenu(menuName = "Create DetailsComponentManifest", fileName = "DetailsComponentManifest", order = 0)]
    public class DetailsComponentManifest : ScriptableObject
    {
        /// <summary>
        /// Unity serializes these public fields. Each one is the source prefab for exactly one
        /// factory binding below. The last three fields drop the "Prefab" suffix but play the same
        /// role.
        /// </summary>
        public DetailsHeaderDivider HeaderDividerPrefab;
        public DetailsHeaderWithBackground HeaderWithBackgroundPrefab;
        public DetailsHeader HeaderPrefab;
        public DetailsTextWithBackground TextWithBackgroundPrefab;
        public DetailsImageDivider ImageDividerPrefab;
        public DetailsTextWithVerticalDivider TextWithVerticalDividerPrefab;
        public DetailsTextWithDivider TextWithDividerPrefab;
        public DetailsTextWithHeader TextWithHeaderPrefab;
        public DetailsLabelWithImage LabelWithImagePrefab;
        public DetailsFrameTopHex FrameTopHexPrefab;
        public DetailsFrameTopCircle FrameTopCirclePrefab;
        public DetailsSpellHeader SpellHeaderPrefab;
        public DetailsTextLeftRight TextLeftRightPrefab;
        public DetailsEntry DetailsEntryPrefab;
        public DetailsEmptySpace DetailsSpacePrefab;
        public DetailsSingleTextWithBackground DetailsSingleTextWithBackground;
        public DetailsBottomFade DetailsBottomFade;
        public DetailsUpgradeLevel DetailsUpgradeLevel;

        /// <summary>
        /// Can run for several different T on one container, giving each consumer type its own
        /// scoped set of factories.
        /// </summary>
        public void InjectFactoriesInto<T>(DiContainer container)
        {
            // Each line has the same shape. The factory's contract is the interface, the instance
            // comes from a fresh copy of the prefab, and WhenInjectedInto keeps the factory
            // private to T. Reassigning a field after this call does not change a binding that
            // already exists.
            container.BindFactory<IDetailsHeaderDivider, DetailsHeaderDividerFactory>().To<DetailsHeaderDivider>().FromComponentInNewPrefab(HeaderDividerPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsHeaderWithBackground, DetailsHeaderWithBackgroundFactory>().To<DetailsHeaderWithBackground>().FromComponentInNewPrefab(HeaderWithBackgroundPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsHeader, DetailsHeaderFactory>().To<DetailsHeader>().FromComponentInNewPrefab(HeaderPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsTextWithBackground, DetailsTextWithBackgroundFactory>().To<DetailsTextWithBackground>().FromComponentInNewPrefab(TextWithBackgroundPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsImageDivider, DetailsImageDividerFactory>().To<DetailsImageDivider>().FromComponentInNewPrefab(ImageDividerPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsTextWithVerticalDivider, DetailsTextWithVerticalDividerFactory>().To<IDetailsTextWithVerticalDivider>().FromComponentInNewPrefab(TextWithVerticalDividerPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsTextWithDivider, DetailsTextWithDividerFactory>().To<IDetailsTextWithDivider>().FromComponentInNewPrefab(TextWithDividerPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsTextWithHeader, DetailsTextWithHeaderFactory>().To<IDetailsTextWithHeader>().FromComponentInNewPrefab(TextWithHeaderPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsLabelWithImage, DetailsLabelWithImageFactory>().To<DetailsLabelWithImage>().FromComponentInNewPrefab(LabelWithImagePrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsFrameTopHex, DetailsFrameTopHexFactory>().To<DetailsFrameTopHex>().FromComponentInNewPrefab(FrameTopHexPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsFrameTopCircle, DetailsFrameTopCircleFactory>().To<DetailsFrameTopCircle>().FromComponentInNewPrefab(FrameTopCirclePrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsSpellHeader, DetailsSpellHeaderFactory>().To<DetailsSpellHeader>().FromComponentInNewPrefab(SpellHeaderPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsTextLeftRight, DetailsTextLeftRightFactory>().To<DetailsTextLeftRight>().FromComponentInNewPrefab(TextLeftRightPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsEntry, DetailsEntryFactory>().To<DetailsEntry>().FromComponentInNewPrefab(DetailsEntryPrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsEmptySpace, DetailsEmptySpaceFactory>().To<DetailsEmptySpace>().FromComponentInNewPrefab(DetailsSpacePrefab).WhenInjectedInto<T>();
            container.BindFactory<IDetailsSingleTextWithBackground, DetailsSingleTextWithBackgroundFactory>().To<DetailsSingleTextWithBackground>().FromComponentInNewPrefab(DetailsSingleTextWithBackground).WhenInjectedInto<T>();
            container.BindFactory<IDetailsBottomFade, DetailsBottomFadeFactory>().To<DetailsBottomFade>().FromComponentInNewPrefab(DetailsBottomFade).WhenInjectedInto<T>();
            container.BindFactory<IDetailsUpgradeLevel, DetailsUpgradeLevelFactory>().To<DetailsUpgradeLevel>().FromComponentInNewPrefab(DetailsUpgradeLevel).WhenInjectedInto<T>();
        }
    }
}
