/*
 * Extends the menu factory with builders for details panels: headers, dividers, text rows in
 * several layouts, frame tops with icons, spell headers, upgrade levels, entries, fades and
 * spacing. Each Create method builds its element under a given parent and returns an interface
 * that usually exposes that element's text meshes or images for later edits. Only header dividers,
 * headers with backgrounds and texts with backgrounds add GetCreated methods here, and these fill
 * a list the caller supplies.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    using System.Collections.Generic;
    using SongsOfConquest.Client.UI;
    using Client.Menu.Utils;

    public interface IDetailsDrawerFactory : IMenuFactoryCollection
    {
        void GetCreatedHeaderDividers(List<IDetailsHeaderDivider> results);
        void GetCreatedHeadersWithBackgrounds(List<IDetailsHeaderWithBackground> results);
        void GetCreatedTextWithBackgrounds(List<IDetailsTextWithBackground> results);

        IDetailsHeaderDivider CreateHeaderDivider(IUITransform parent, string text);

        /// <summary>
        /// Returns IDetailsHeaderWithBackground, which exposes left and right header text meshes
        /// for the two strings.
        /// </summary>
        IDetailsHeaderWithBackground CreateDualHeaderWithBackground(IUITransform parent, string leftHeader, string rightHeader);

        IDetailsHeader CreateHeader(IUITransform parent, string header);

        IDetailsTextWithBackground CreateTextWithBackground(IUITransform parent, string leftText, string rightText);

        IDetailsImageDivider CreateImageDivider(IUITransform parent);

        IDetailsTextWithVerticalDivider CreateTextWithVerticalDivider(IUITransform parent, string leftTopText, string leftBottomText, string rightTopText, string rightBottomText);

        IDetailsTextWithDivider CreateTextWithDivider(IUITransform parent, string symbol, string text);

        IDetailsTextWithHeader CreateTextWithHeader(IUITransform parent, string header, string details);

        IDetailsLabelWithImage CreateLabelWithImage(IUITransform parent, string text, InputType type);

        IDetailsFrameTopHex CreateFrameTopHex(IUITransform parent, Sprite icon);

        IDetailsFrameTopCircle CreateFrameTopCircle(IUITransform parent, Sprite icon);

        IDetailsSpellHeader CreateSpellHeader(IUITransform parent, string header, string subHeader);

        IDetailsTextLeftRight CreateTextLeftRight(IUITransform parent, string leftText, string rightText);

        IDetailsSingleTextWithBackground CreateSingleTextWithBackground(IUITransform parent, string text);

        IDetailsBottomFade CreateBottomFade(IUITransform parent, Color color);

        /// <summary>
        /// current and max are ints; the returned object exposes Frames and Fills lists.
        /// </summary>
        IDetailsUpgradeLevel CreateUpgradeLevel(IUITransform parent, string label, int current, int max);

        IDetailsEntry CreateEntry(IUITransform parent);

        /// <summary>
        /// The size comes from DetailsEmptySpace.DetailsSpaceSize rather than a number.
        /// </summary>
        IDetailsEmptySpace CreateSpace(IUITransform currentParent, DetailsEmptySpace.DetailsSpaceSize spaceSize);
    }
}
