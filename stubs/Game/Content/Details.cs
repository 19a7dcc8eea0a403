// Stand-in for the game's tooltip details core: what a details record is, the drawer it draws into, plain text and cost details, and the spacer widgets.
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Common.Details
{
    public enum DetailsFrame
    {
        Default,
        Normal,
        Small,
        SmallPlain,
        Medium,
        HalfWidth,
        Hex,
        Circle,
        Complex,
        Widget,
        UI,
        Screen,
        CameraFacing,
        BottomLeft,
        SecondaryTopLeft,
        MainDetailsTextArea,
        OBJECTIVE,
    }

    // An input a tooltip line asks for: an input action, or none.
    public class InputType
    {
        public static readonly InputType NoInput = new InputType(null);
        public static readonly InputType Closed = new InputType(null);
        public static readonly InputType LeftMouseClick = new InputType(null, "LeftMouseClick");
        public static readonly InputType LeftMouseClickOrConfirm = new InputType(null, "LeftMouseClickOrConfirm");
        public static readonly InputType LeftMouseClickOrSelect = new InputType(null, "LeftMouseClickOrSelect");
        public static readonly InputType RightMouseClickOrCursorConfirm = new InputType(null, "RightMouseClickOrCursorConfirm");

        private readonly string _name;

        public InputType(ActionReference? action)
            : this(action, action?.Identifier)
        {
        }

        private InputType(ActionReference? action, string name)
        {
            Action = action;
            _name = name;
        }

        public ActionReference? Action { get; }

        // The inline tag that shows this input's glyph, empty when there is no input.
        public string GetTagForCurrentInputMode()
        {
            return string.IsNullOrEmpty(_name) ? string.Empty : "<sprite name=\"" + _name + "\">";
        }
    }

    // A tooltip's contents: it draws itself into a drawer.
    public interface IDetails
    {
        DetailsFrame Frame { get; }
        bool IsSecondary { get; set; }
        void Draw(IDetailsDrawer drawer, ILocalizationHandler loc);
    }

    public interface IDetailsDrawer
    {
        void StartBuild(IUITransform transform, IUITransform iconParent);
        void BeginHorizontal();
        void EndHorizontal();
        void Clear();
        Sprite GetUpgradeIcon();
        Sprite GetDefenceIcon();
        Sprite GetBuildingInProgressIcon();
        Sprite GetTroopIcon();
        Sprite GetPillageIcon();
        System.Collections.Generic.IEnumerable<DetailsSidePanelDescription> AllSidePanels { get; }
        void RegisterSidePanelDescription(DetailsSidePanelDescription description);
        IUITextMesh AddText(string text, FontType fontType = FontType.Info1, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle, FontColor fontColor = FontColor.Header);
        Sprite GetResourceIcon(int resourceType, bool largeIcon = true);
        void AddHeaderDivider(string text, string subHeaderText = "", Color backgroundColor = default,
            FontType type = FontType.Header1, FontType subHeaderType = FontType.Info2,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle);
        void AddHeader(string header);
        void AddDualHeaderWithBackground(string leftText, string rightText);
        IUITextMesh AddSingleTextWithBackground(string text);
        void AddTextWithBackground(string leftText, string rightText);
        void AddImageDivider();
        void AddSpace(DetailsEmptySpace.DetailsSpaceSize spaceSize = DetailsEmptySpace.DetailsSpaceSize.Default);
        void AddTextWithVerticalDivider(string leftTopText, string leftBottomText, string rightTopText, string rightBottomText);
        void AddTextWithDivider(string symbol, string text);
        (IUITextMesh, IUITextMesh) AddTextWithHeader(string header, string details);
        void AddLabelWithImage(string text, InputType inputType);
        void AddFrameTopHex(Sprite icon);
        void AddFrameTopCircle(Sprite icon);
        void AddSpellHeader(string header, string subHeader);
        void AddTextLeftRight(string leftText, string rightText);
        void AddBottomFade(Color color);
        void AddUpgradeLevel(string label, int current, int max);
        IUIImage AddImage(Sprite icon);
        IUIImage AddImage(Sprite icon, int maxSize);
        void AddEntry(Sprite icon, string text, string value, bool showBackground);
        float CalculateTextContentWidth();
    }

    // A title and a text, given as texts or as localization keys.
    public class PlainTextDetails : IDetails
    {
        public string Title;
        public string TitleKey;
        public string Text;
        public string TextKey;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            string title = !string.IsNullOrEmpty(TitleKey) ? loc.GetText(TitleKey) : Title;
            string text = !string.IsNullOrEmpty(TextKey) ? loc.GetText(TextKey) : Text;
            if (!string.IsNullOrEmpty(title))
            {
                drawer.AddHeader(title);
            }
            if (!string.IsNullOrEmpty(text))
            {
                drawer.AddText(text);
            }
        }
    }

    // A cost drawn as one entry per resource.
    public struct CostDetails : IDetails
    {
        public Cost Cost;
        public bool HideZeroCosts;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (Cost == null)
            {
                return;
            }
            foreach (Cost.CostEntry entry in Cost.SortedCostEntries)
            {
                if (HideZeroCosts && entry.Amount == 0)
                {
                    continue;
                }
                drawer.AddEntry(drawer.GetResourceIcon((int)entry.Type), loc.GetText("Resources/" + entry.Type), entry.Amount.ToString(), false);
            }
        }
    }

    public class DetailsSidePanelDescription
    {
        public string Title;
        public string Description;
        public Sprite Icon;
        public bool IsActive;
    }

    public interface IDetailsEmptySpace : IUITransform, IPoolable
    {
        LayoutElement LayoutElement { get; }
    }

    // A blank gap whose height is the size's value.
    public class DetailsEmptySpace : UITransform, IDetailsEmptySpace
    {
        public enum DetailsSpaceSize
        {
            Tiny = 2,
            SMALL = 4,
            Small = 4,
            Default = 8,
            Medium = 8,
            Present = 8,
            Large = 12,
            Big = 16,
            BIG = 16,
            SIZE_L = 16,
            Larger = 20,
            Full = 24,
            Huge = 32,
            X4Large = 48,
            Massive = 64,
        }

        [SerializeField] private LayoutElement _layoutElement;

        public LayoutElement LayoutElement => _layoutElement;
    }

    public class DetailsEmptySpaceFactory : PlaceholderFactory<IDetailsEmptySpace>
    {
    }

    public interface IDetailsImageDivider : IUITransform, IPoolable
    {
    }

    public class DetailsImageDivider : UITransform, IDetailsImageDivider
    {
    }

    public class DetailsImageDividerFactory : PlaceholderFactory<IDetailsImageDivider>
    {
    }

    public class DetailsBottomFade : UITransform, IDetailsBottomFade
    {
        [SerializeField] private Image _image;

        public Image Image => _image;
    }

    public class DetailsBottomFadeFactory : PlaceholderFactory<IDetailsBottomFade>
    {
    }
}
