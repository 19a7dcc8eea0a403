/*
 * Builds a details panel by sending each Add call to a factory, together with the parent transform
 * that is current at that moment. A build starts with StartBuild, which clears the previous build
 * and sets the root, the icon parent and the current parent. It then continues with any Add calls,
 * optionally grouped between BeginHorizontal and EndHorizontal. Frame icons go under the separate
 * icon parent, and everything else goes under the current parent. Side panel descriptions
 * registered during a build are kept in a list that every StartBuild or Clear empties.
 */
using System.Collections.Generic;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Common.Details
{
    public class DetailsDrawer : IDetailsDrawer
    {
        /// <summary>
        /// Creates the widgets and keeps track of them. Clear and CalculateTextContentWidth depend
        /// on that tracking.
        /// </summary>
        private IDetailsDrawerFactory _factory;
        private List<DetailsSidePanelDescription> _sidePanels = new();
        private IMenuIconFactory _menuIconFactory;
        private IUITransform _transform;
        /// <summary>
        /// Where new widgets are placed. BeginHorizontal and EndHorizontal move it, and Clear sets
        /// it to null, so Add calls made before StartBuild pass a null parent.
        /// </summary>
        private IUITransform _currentParent;
        private IUITransform _iconParent;

        public DetailsDrawer(IDetailsDrawerFactory factory, IMenuIconFactory menuIconFactory)
        {
            _factory = factory;
            _menuIconFactory = menuIconFactory;
        }

        /// <summary>
        /// Wires the graph. The manifest factories and the icon factory are visible only to
        /// DetailsDrawerFactory, and that factory is visible only to DetailsDrawer. NonLazy makes
        /// the drawer singleton get built when the container starts, not on first request.
        /// </summary>
        public static void Install(DiContainer container, DetailsComponentManifest detailsComponentManifest, MenuIconManifest icons, MenuFactoryCollectionSettings factorySettings)
        {
            detailsComponentManifest.InjectFactoriesInto<DetailsDrawerFactory>(container);
            container.Bind<IMenuIconFactory>().FromInstance(icons).AsSingle().WhenInjectedInto<DetailsDrawerFactory>();
            factorySettings.Install(container, null);
            container.BindInterfacesAndSelfTo<DetailsDrawerFactory>().AsSingle().WhenInjectedInto<DetailsDrawer>();
            container.BindInterfacesAndSelfTo<DetailsDrawer>().AsSingle().NonLazy();
        }

        public void StartBuild(IUITransform transform, IUITransform iconParent)
        {
            // Clearing first stops widgets and side panels from an earlier build from mixing into
            // the new one.
            Clear();
            _transform = transform;
            _iconParent = iconParent;
            _currentParent = transform;
        }

        public void BeginHorizontal()
        {
            // Supports nesting. Each call creates a new layout inside whatever is current and
            // makes that layout the new parent.
            _currentParent = _factory.CreateHorizontalLayout(_currentParent, 8f);
        }

        public void EndHorizontal()
        {
            // Steps up one level, or falls back to the root if the layout has no parent. Calls
            // must be paired with BeginHorizontal. An extra call made at the root moves to the
            // root's own parent whenever that parent is not null.
            _currentParent = _currentParent.Parent != null ? _currentParent.Parent : _transform;
        }

        public void Clear()
        {
            _factory.Clear();
            _transform = null;
            _currentParent = null;
            _iconParent = null;
            _sidePanels.Clear();
        }

        public Sprite GetUpgradeIcon() => _menuIconFactory.GetUpgradeIcon();
        public Sprite GetDefenceIcon() => _menuIconFactory.GetDefenceIcon();
        public Sprite GetBuildingInProgressIcon() => _menuIconFactory.GetBuildingInProgressIcon();
        public Sprite GetTroopIcon() => _menuIconFactory.GetTroopIcon();
        public Sprite GetPillageIcon() => _menuIconFactory.GetPillageIcon();

        /// <summary>
        /// Returns the live list, not a snapshot, so callers see later registrations and the
        /// emptying done by Clear.
        /// </summary>
        public IEnumerable<DetailsSidePanelDescription> AllSidePanels => _sidePanels;

        public void RegisterSidePanelDescription(DetailsSidePanelDescription description)
        {
            _sidePanels.Add(description);
        }

        public IUITextMesh AddText(string text, FontType type = FontType.Info1, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, 
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle, FontColor fontColor = FontColor.Header)
        {
            var textMesh = _factory.CreateTextMesh(_currentParent, text);
            textMesh.FontType = type;
            textMesh.HorizontalAlignment = horizontalAlignment;
            textMesh.VerticalAlignment = verticalAlignment;
            textMesh.FontColor = fontColor;
            return textMesh;
        }
        
        /// <summary>
        /// Casts the int to ResourceType and returns the Result of the icon lookup.
        /// </summary>
        public Sprite GetResourceIcon(int resourceType, bool largeIcon = true) => _menuIconFactory.GetResourceIcon((ResourceType)resourceType, largeIcon).Result;

        public void AddHeaderDivider(string text, string subHeaderText, Color backgroundColor, 
            FontType type = FontType.Header1, FontType subHeaderType = FontType.Info2, 
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle)
        {
            var divider = _factory.CreateHeaderDivider(_currentParent, text);
            divider.TextMesh.FontType = type;
            divider.TextMesh.HorizontalAlignment = horizontalAlignment;
            divider.TextMesh.VerticalAlignment = verticalAlignment;
            // Three cases apply. A null subheader hides it and leaves the background color
            // untouched. An empty string sets the color but keeps the subheader hidden, because
            // the length is 0. Any other text shows it. The upgrade details pass string.Empty to
            // get the team color with no subheader.
            if (subHeaderText != null)
            {
                divider.BackgroundColor = backgroundColor;
                divider.SubHeader.Active = subHeaderText.Length > 0;
                divider.SubHeader.FontType = subHeaderType;
                divider.SubHeader.Text = subHeaderText;
            }
            else
            {
                divider.SubHeader.Active = false;
            }
        }

        public void AddHeader(string header)
        {
            _factory.CreateHeader(_currentParent, header);
        }

        public void AddDualHeaderWithBackground(string leftText, string rightText)
        {
            _factory.CreateDualHeaderWithBackground(_currentParent, leftText, rightText);
        }

        public IUITextMesh AddSingleTextWithBackground(string text)
        {
            return _factory.CreateSingleTextWithBackground(_currentParent, text).TextMesh;
        }

        public void AddTextWithBackground(string leftText, string rightText)
        {
            _factory.CreateTextWithBackground(_currentParent, leftText, rightText);
        }

        public void AddImageDivider()
        {
            _factory.CreateImageDivider(_currentParent);
        }

        public void AddSpace(DetailsEmptySpace.DetailsSpaceSize spaceSize)
        {
            _factory.CreateSpace(_currentParent, spaceSize);
        }

        public void AddTextWithVerticalDivider(string leftTopText, string leftBottomText, string rightTopText, string rightBottomText)
        {
            _factory.CreateTextWithVerticalDivider(_currentParent, leftTopText, leftBottomText, rightTopText, rightBottomText);
        }

        public void AddTextWithDivider(string symbol, string text)
        {
            _factory.CreateTextWithDivider(_currentParent, symbol, text);
        }

        public (IUITextMesh, IUITextMesh) AddTextWithHeader(string header, string details)
        {
            var panel = _factory.CreateTextWithHeader(_currentParent, header, details);
            return (panel.HeaderTextMesh, panel.DetailsTextMesh);
        }

        public void AddLabelWithImage(string text, InputType inputType)
        {
            _factory.CreateLabelWithImage(_currentParent, text, inputType);
        }

        public void AddFrameTopHex(Sprite icon)
        {
            // Frames attach to the icon parent rather than the current parent, so horizontal
            // groups never affect them.
            _factory.CreateFrameTopHex(_iconParent, icon);
        }
        
        public void AddFrameTopCircle(Sprite icon)
        {
            _factory.CreateFrameTopCircle(_iconParent, icon);
        }

        public void AddSpellHeader(string header, string subHeader)
        {
            _factory.CreateSpellHeader(_currentParent, header, subHeader);
        }

        public void AddTextLeftRight(string leftText, string rightText)
        {
            _factory.CreateTextLeftRight(_currentParent, leftText, rightText);
        }

        public void AddBottomFade(Color color)
        {
            _factory.CreateBottomFade(_currentParent, color);
        }

        public void AddUpgradeLevel(string label, int current, int max)
        {
            _factory.CreateUpgradeLevel(_currentParent, label, current, max);
        }

        public IUIImage AddImage(Sprite icon)
        {
            return _factory.CreateImage(_currentParent, icon, true);
        }

        /// <summary>
        /// Example: maxSize 64 sets Size to (64, 64, 64) with PreserveAspect on, so the sprite fits
        /// that box and keeps its proportions.
        /// </summary>
        public IUIImage AddImage(Sprite icon, int maxSize)
        {
            var image = AddImage(icon);
            image.Size = Vector3.one * maxSize;
            image.PreserveAspect = true;
            return image;    
        }

        public void AddEntry(Sprite icon, string text, string value, bool showBackground)
        {
            var entry = _factory.CreateEntry(_currentParent);
            entry.Icon = icon;
            entry.Text = text;
            entry.ValueText = value;
            entry.Background = showBackground;
        }
        
        /// <summary>
        /// Collects every text mesh the factory reports and returns the widest text bounds. With no
        /// text meshes the result is 0.
        /// </summary>
        public float CalculateTextContentWidth()
        {
            var textMeshes = new List<IUITextMesh>();
            _factory.GetCreatedTextMeshes(textMeshes);
            float maxWidth =0;
            foreach (var textMesh in textMeshes)
            {
                // Rebuilds the mesh before its bounds are read, so the measured width matches the
                // current text.
                textMesh.ForceMeshUpdate();
                maxWidth = Mathf.Max(maxWidth, textMesh.TextBounds.size.x);
            }
            return maxWidth;
        }
    }
}
