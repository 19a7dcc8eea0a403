/*
 * Builds the small UI elements that make up a details or tooltip view, and keeps a record of each
 * one it makes so they can be reported and released together. Each details Create method takes a
 * fresh element from its own per-kind factory, switches it on, fills in its texts or sprites, puts
 * it under the given parent and adds it to a matching list. Generic menu controls and all
 * IMenuFactoryCollection queries go straight to the wrapped collection, so callers can use one
 * object for both kinds. The lists are shared state that keeps growing until Clear empties them
 * and the wrapped collection as well.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Options;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common.Details {
	/// <summary>
	/// Handles custom logic for unifying the UI's based on the <see cref="DetailDrawerData"/> provided.
	/// </summary>
	public class DetailsDrawerFactory : IDetailsDrawerFactory, IMenuFactoryCollection {
		/// <summary>
		/// Each dependency is stored as given, with no null checks, so a missing factory only fails
		/// when the Create method that uses it is first called. The collection passed as factory
		/// creates and records every generic control this class forwards.
		/// </summary>
		public DetailsDrawerFactory(
			IMenuFactoryCollection factory, DetailsHeaderDividerFactory headerDividerFactory,
			DetailsHeaderWithBackgroundFactory headerWithBackgroundFactory, DetailsHeaderFactory headerFactory,
			DetailsTextWithBackgroundFactory textWithBackgroundFactory, DetailsImageDividerFactory imageDividerFactory,
			DetailsTextWithVerticalDividerFactory textWithVerticalDividerFactory,
			DetailsTextWithDividerFactory textWithDividerFactory,
			DetailsTextWithHeaderFactory textWithHeaderFactory, DetailsLabelWithImageFactory labelWithImageFactory,
			DetailsFrameTopHexFactory frameTopHexFactory, DetailsFrameTopCircleFactory frameTopCircleFactory,
			DetailsSpellHeaderFactory spellHeaderFactory, DetailsTextLeftRightFactory textLeftRightFactory,
			DetailsEntryFactory entryFactory, DetailsEmptySpaceFactory spaceFactory,
			DetailsSingleTextWithBackgroundFactory singleFactory, DetailsBottomFadeFactory bottomFadeFactory,
			DetailsUpgradeLevelFactory upgradeLevelFactory, IMenuIconFactory menuIconFactory ) {
			_factory = factory;
			_headerDividerFactory = headerDividerFactory;
			_headerWithBackgroundFactory = headerWithBackgroundFactory;
			_HeaderFactory = headerFactory;
			_textWithBackgroundFactory = textWithBackgroundFactory;
			_imageDividerFactory = imageDividerFactory;
			_textWithVerticalDividerFatory = textWithVerticalDividerFactory;
			_textWithDividerFactory = textWithDividerFactory;
			_textWithHeaderFactory = textWithHeaderFactory;
			_labelWithImageFactory = labelWithImageFactory;
			_frameTopHexFactory = frameTopHexFactory;
			_frameTopCircleFactory = frameTopCircleFactory;
			_spellHeaderFactory = spellHeaderFactory;
			_textLeftRightFactory = textLeftRightFactory;
			_entryFactory = entryFactory;
			_emptySpaceFactory = spaceFactory;
			_singleTextWithBackgroundFactory = singleFactory;
			_bottomFadeFactory = bottomFadeFactory;
			_upgradeLevelFactory = upgradeLevelFactory;
			_menuIconFactory = menuIconFactory;
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedTexts( List<IUIText> results ) {
			_factory.GetCreatedTexts( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedTextMeshes( List<IUITextMesh> results ) {
			_factory.GetCreatedTextMeshes( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedInputFields( List<IUIInputField> results ) {
			_factory.GetCreatedInputFields( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedTextMeshInputFields( List<IUITextMeshInputField> results ) {
			_factory.GetCreatedTextMeshInputFields( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedTimeInputFields( List<IUITimeInputField> results ) {
			_factory.GetCreatedTimeInputFields( results );
		}

		public IUIButton CreateCleanButton( IUITransform parent, string text, Action callback ) {
			Debug.LogError( "No need to create buttons in tooltips" );
			return null;
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedButtons( List<IUIButton> results ) {
			_factory.GetCreatedButtons( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedSliders( List<IUISlider> results ) {
			_factory.GetCreatedSliders( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedToggles( List<IUIToggle> results ) {
			_factory.GetCreatedToggles( results );
		}

		/// <summary>
		/// Passes through to the wrapped collection like GetCreatedToggles, but for toggles made
		/// with CreateTinyToggle.
		/// </summary>
		public void GetCreatedTinyToggles( List<IUIToggle> results ) {
			_factory.GetCreatedTinyToggles( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedTextMeshDropdowns( List<IUITextMeshDropdown> results ) {
			_factory.GetCreatedTextMeshDropdowns( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedDropdowns( List<IUIDropdown> results ) {
			_factory.GetCreatedDropdowns( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedDividers( List<IUITransform> results ) {
			_factory.GetCreatedDividers( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedImages( List<IUIImage> results ) {
			_factory.GetCreatedImages( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedHorizontalLayouts( List<IUITransform> results ) {
			_factory.GetCreatedHorizontalLayouts( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedVerticalLayouts( List<IUITransform> results ) {
			_factory.GetCreatedVerticalLayouts( results );
		}

		/// <summary>
		/// Implements <see cref="IMenuFactoryCollection" /> to pass through the factory for getting all
		/// elements in case we need it very soon.
		/// </summary>
		/// <param name="results"></param>
		public void GetCreatedListViews( List<IUIListView> results ) {
			_factory.GetCreatedListViews( results );
		}

		public IUIKeyBinding CreateKeyBinding( IUITransform parent ) {
			return null;
		}

		public void GetCreatedKeyBindings( List<IUIKeyBinding> results ) {
		}

		/// <summary>
		/// Appends to results and never empties it first. If a caller reuses one list across two
		/// calls, every element is reported twice, so the caller must clear the list itself. Only
		/// elements created since the last Clear are included.
		/// </summary>
		public void GetCreatedHeaderDividers( List<IDetailsHeaderDivider> results ) {
			results.AddRange( _headerDividers );
		}

		/// <summary>
		/// Appends in the same way as GetCreatedHeaderDividers, so a reused results list must be
		/// emptied by the caller.
		/// </summary>
		public void GetCreatedHeadersWithBackgrounds( List<IDetailsHeaderWithBackground> results ) {
			results.AddRange( _headersWithBackgrounds );
		}

		/// <summary>
		/// Appends in the same way as GetCreatedHeaderDividers. Rows from CreateTextWithBackground
		/// land here, but single-text rows do not.
		/// </summary>
		public void GetCreatedTextWithBackgrounds( List<IDetailsTextWithBackground> results ) {
			results.AddRange( _textWithBackgrounds );
		}

		public void GetCreatedSelections( List<OptionsSelectable> results ) {
		}

		/// <summary>
		/// Each of these properties copies its list into a new array on every read. The caller's
		/// array keeps its contents after Clear, changes to it never reach the tracked list, and
		/// each read allocates.
		/// </summary>
		public IDetailsImageDivider[] ImageDividers {
			get { return _imageDividers.ToArray(); }
		}

		public IDetailsTextWithVerticalDivider[] TextWithVerticalDividers {
			get { return _textWithVeriVerticalDividers.ToArray(); }
		}

		public IDetailsTextWithDivider[] TextWithDividers {
			get { return _textWithDividers.ToArray(); }
		}

		public IDetailsTextWithHeader[] TextWithHeaders {
			get { return _textWithHeaders.ToArray(); }
		}

		public IDetailsLabelWithImage[] LabelWithImages {
			get { return _labelWithImages.ToArray(); }
		}

		public IDetailsFrameTopHex[] FrameTopHexes {
			get { return _frameTopHexes.ToArray(); }
		}

		public IDetailsFrameTopCircle[] FrameTopCircles {
			get { return _frameTopCircles.ToArray(); }
		}

		public IDetailsSpellHeader[] SpellHeaders {
			get { return _spellHeaders.ToArray(); }
		}

		public IDetailsTextLeftRight[] TextLeftRights {
			get { return _textLeftRights.ToArray(); }
		}

		public IDetailsEmptySpace[] EmptySpaces {
			get { return _emptySpaces.ToArray(); }
		}

		public IDetailsSingleTextWithBackground[] SingleTextWithBackgrounds {
			get { return _singleTextWithBackgrounds.ToArray(); }
		}

		public IDetailsBottomFade[] BottomFades {
			get { return _bottomFades.ToArray(); }
		}

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsHeaderDivider> _headerDividers =
			new List<IDetailsHeaderDivider>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsHeaderWithBackground> _headersWithBackgrounds =
			new List<IDetailsHeaderWithBackground>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsHeader> _headersackgrounds =
			new List<IDetailsHeader>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsTextWithBackground> _textWithBackgrounds = new List<IDetailsTextWithBackground>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsImageDivider> _imageDividers = new List<IDetailsImageDivider>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsTextWithVerticalDivider> _textWithVeriVerticalDividers =
			new List<IDetailsTextWithVerticalDivider>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsTextWithDivider> _textWithDividers = new List<IDetailsTextWithDivider>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsTextWithHeader> _textWithHeaders = new List<IDetailsTextWithHeader>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsLabelWithImage> _labelWithImages = new List<IDetailsLabelWithImage>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsFrameTopHex> _frameTopHexes = new List<IDetailsFrameTopHex>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsFrameTopCircle> _frameTopCircles = new List<IDetailsFrameTopCircle>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsSpellHeader> _spellHeaders = new List<IDetailsSpellHeader>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsTextLeftRight> _textLeftRights = new List<IDetailsTextLeftRight>();

		/// <summary>
		/// Holds the elements made by CreateSingleTextWithBackground until Clear runs, and backs
		/// SingleTextWithBackgrounds.
		/// </summary>
		private List<IDetailsSingleTextWithBackground> _singleTextWithBackgrounds = new List<IDetailsSingleTextWithBackground>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsEmptySpace> _emptySpaces = new List<IDetailsEmptySpace>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsBottomFade> _bottomFades = new List<IDetailsBottomFade>();

		/// <summary>
		/// Must hold Unity Objects that can then be returned easily to the <see cref="DetailsDrawerFactory"/> at
		/// request.
		/// </summary>
		private List<IDetailsUpgradeLevel> _upgrades = new List<IDetailsUpgradeLevel>();

		/// <summary>
		/// Must clear all lists created when finished. Prevents Unity Objects from holding data too long.
		/// </summary>
		public void Clear() {
			// This method only drops references. It does not deactivate or reparent any element
			// itself, so an element a caller still holds keeps working. After it runs, every
			// getter and array property reports nothing until new elements are created.
			_headerDividers.Clear();
			_headersWithBackgrounds.Clear();
			_headersackgrounds.Clear();
			_imageDividers.Clear();
			_textWithVeriVerticalDividers.Clear();
			_textWithDividers.Clear();
			_textWithHeaders.Clear();
			_textWithBackgrounds.Clear();
			_labelWithImages.Clear();
			_frameTopHexes.Clear();
			_frameTopCircles.Clear();
			_spellHeaders.Clear();
			_textLeftRights.Clear();
			_singleTextWithBackgrounds.Clear();
			_upgrades.Clear();
			_bottomFades.Clear();
			// The wrapped collection is cleared in the same call, so generic controls made through
			// the pass-through Create methods are forgotten together with the details elements.
			_factory.Clear();
			_emptySpaces.Clear();
		}

		/// <summary>
		/// Builds "DualHeader" described UI prefab.
		/// </summary>
		/// <param name="parent">Who should be <see cref="IUITransform.Parent"/> of the element.</param>
		/// <param name="text">String to pack.</param>
		/// <returns></returns>
		public IDetailsHeaderDivider CreateHeaderDivider( IUITransform parent, string text ) {
			// The usual steps of the details builders: take an element from its factory, switch it
			// on, set its text, parent it, then record it so GetCreatedHeaderDividers and Clear
			// can reach it.
			var element = _headerDividerFactory.Create();
			element.Active = true;
			element.TextMesh.Text = text;
			element.Parent = parent;
			_headerDividers.Add( element );

			return element;
		}

		public IDetailsHeader CreateHeader( IUITransform parent, string header ) {
			// Follows the same steps as CreateHeaderDivider, but the text goes to HeaderTextMesh
			// and the element is recorded in _headersackgrounds.
			var element = _HeaderFactory.Create();
			element.Active = true;
			element.HeaderTextMesh.Text = header;
			element.Parent = parent;
			_headersackgrounds.Add( element );

			return element;
		}

		public IDetailsBottomFade CreateBottomFade( IUITransform parent, Color color ) {
			// The element is parented before LocalPosition is set to zero, so the zero is relative
			// to the new parent and puts the fade at the parent's local origin. The fade is tinted
			// by writing color to its Image.
			var element = _bottomFadeFactory.Create();
			element.Image.color = color;
			element.Parent = parent;
			element.LocalPosition = Vector3.zero;
			element.SetRight( 0 );
			_bottomFades.Add( element );

			return element;
		}
		
		public IDetailsUpgradeLevel CreateUpgradeLevel( IUITransform parent, string label, int current, int max ) {
			// Shows one frame for each level up to max and one fill for each level up to current,
			// limited to the number of frames the prefab has. For example, current 2 and max 4 on
			// a prefab with 5 frames shows frames 0 to 3 and fills 0 and 1, and hides frame 4 and
			// fills 2 to 4. Values above the frame count are capped by the loop, and zero or
			// negative values hide everything.
			var element = _upgradeLevelFactory.Create();
			element.Label.Text = label;
			// Fills is read with the same index, so the prefab needs at least as many fills as
			// frames or this throws an out-of-range exception.
			for(int i = 0; i < element.Frames.Count; i++) {
				element.Frames[i].SetActive( i < max );
				element.Fills[i].SetActive( i < current );
			}

			element.Parent = parent;
			// Recorded in _upgrades so Clear drops it. No getter here reports these elements.
			_upgrades.Add( element );

			return element;
		}

		/// <summary>
		/// Builds "DualHeader" described UI prefab.
		/// </summary>
		/// <param name="parent">Who should be <see cref="IUITransform.Parent"/> of the element.</param>
		/// <param name="leftHeader">Text for left <see cref="UITextMesh"/>.</param>
		/// <param name="rightHeader">Text for right <see cref="UITextMesh"/>.</param>
		/// <returns></returns>
		public IDetailsHeaderWithBackground CreateDualHeaderWithBackground( IUITransform parent, string leftHeader,
			string rightHeader ) {
			// Same steps as CreateHeaderDivider, with the left and right header strings going into
			// their own text meshes.
			var element = _headerWithBackgroundFactory.Create();
			element.Active = true;
			element.LeftHeaderTextMesh.Text = leftHeader;
			element.RightHeaderTextMesh.Text = rightHeader;
			element.Parent = parent;
			_headersWithBackgrounds.Add( element );

			return element;
		}

		/// <summary>
		/// Builds "DualText" described UI prefab.
		/// </summary>
		/// <param name="parent">Who should be <see cref="IUITransform.Parent"/> of the element.</param>
		/// <param name="leftText">Text for left <see cref="UITextMesh"/>.</param>
		/// <param name="rightText">Text for right <see cref="UITextMesh"/>.</param>
		/// <returns></returns>
		public IDetailsTextWithBackground CreateTextWithBackground( IUITransform parent, string leftText,
			string rightText ) {
			// Parent must be set before the background test below. Reading ChildCount earlier
			// would count one child too few and flip the stripe pattern.
			var element = _textWithBackgroundFactory.Create();
			element.Active = true;
			element.LeftTextMesh.Text = leftText;
			element.RightTextMesh.Text = rightText;
			element.Parent = parent;
			// ChildCount is read after parenting, so it includes this row. The first row under an
			// empty parent gives 1 and shows its background, and the second gives 2 and hides it,
			// which makes alternating stripes. Any other children already under parent, of any
			// kind, shift this pattern.
			element.Background.enabled = element.Parent.ChildCount % 2 != 0;
			_textWithBackgrounds.Add( element );
			return element;
		}

		/// <summary>
		/// Builds <see cref="IDetailsSingleTextWithBackground"/> element.
		/// </summary>
		/// <param name="parent">Who should be <see cref="IUITransform.Parent"/> of the element.</param>
		/// <param name="text">Text for left <see cref="UITextMesh"/>.</param>
		/// <returns><see cref="IDetailsSingleTextWithBackground"/> element.</returns>
		public IDetailsSingleTextWithBackground CreateSingleTextWithBackground( IUITransform parent,
			string text ) {
			// Unlike CreateTextWithBackground, this row does not touch its Background, so it keeps
			// the prefab's setting no matter where it sits under parent.
			var element = _singleTextWithBackgroundFactory.Create();
			element.Active = true;
			element.TextMesh.Text = text;
			element.Parent = parent;
			_singleTextWithBackgrounds.Add( element );

			return element;
		}

		/// <summary>
		/// Builds "ImageDivider" described UI prefab.
		/// </summary>
		/// <param name="parent">Who should be <see cref="IUITransform.Parent"/> of the element.</param>
		public IDetailsImageDivider CreateImageDivider( IUITransform parent ) {
			// Only the active flag and parent are set, because the divider has no text or sprite
			// to fill.
			var element = _imageDividerFactory.Create();
			element.Active = true;
			element.Parent = parent;
			_imageDividers.Add( element );
			return element;
		}

		/// <summary>
		/// Builds <see cref="IDetailsTextWithVerticalDivider"/> element.
		/// </summary>
		/// <param name="parent">Who should be <see cref="IUITransform.Parent"/> of the element.</param>
		/// <param name="leftTopText">Text content of the left top corner.</param>
		/// <param name="leftBottomText">Text content of the left bottom corner.</param>
		/// <param name="rightTopText">Text content of the right top corner.</param>
		/// <param name="rightBottomText">Text content of the right bottom corner.</param>
		/// <returns><see cref="IDetailsTextWithVerticalDivider"/> element.</returns>
		public IDetailsTextWithVerticalDivider CreateTextWithVerticalDivider( IUITransform parent, string leftTopText,
			string leftBottomText, string rightTopText, string rightBottomText ) {
			// Each of the four strings goes to the corner mesh of the same name. The element is
			// recorded in _textWithVeriVerticalDividers, which backs TextWithVerticalDividers.
			var element = _textWithVerticalDividerFatory.Create();
			element.Active = true;
			element.Parent = parent;
			element.LeftTopTextMesh.Text = leftTopText;
			element.LeftBottomTextMesh.Text = leftBottomText;
			element.RightTopTextMesh.Text = rightTopText;
			element.RightBottomTextMesh.Text = rightBottomText;
			_textWithVeriVerticalDividers.Add( element );
			return element;
		}

		public IDetailsTextWithDivider CreateTextWithDivider( IUITransform parent, string symbol, string text ) {
			// The symbol and the text are written to separate meshes, SymbolTextMesh and TextMesh.
			var element = _textWithDividerFactory.Create();
			element.Active = true;
			element.Parent = parent;
			element.SymbolTextMesh.Text = symbol;
			element.TextMesh.Text = text;
			_textWithDividers.Add( element );
			return element;
		}

		public IDetailsTextWithHeader CreateTextWithHeader( IUITransform parent, string header, string details ) {
			// Header and details strings go to their own meshes, and the element is recorded for
			// TextWithHeaders.
			var element = _textWithHeaderFactory.Create();
			element.Active = true;
			element.Parent = parent;
			element.HeaderTextMesh.Text = header;
			element.DetailsTextMesh.Text = details;
			_textWithHeaders.Add( element );
			return element;
		}

		public IDetailsLabelWithImage CreateLabelWithImage( IUITransform parent, string text, InputType type ) {
			// If there is no input manager, isController is false, so the method uses the separate
			// icon lookup below.
			var manager = InputManagerStaticAccessUnsafe.Current;
			bool isController = manager != null && manager.CurrentInputMode == InputMode.Controller;
			
			if (isController) {
				// In controller mode the binding's icon is placed inline as a sprite tag, joined
				// to the label by a non-breaking space (U+00A0) so the icon and the first word are
				// not split across lines. If the type has no action, or no metadata is found for
				// it, the text stays plain.
				if ( type.Action is not null ) {
					if ( manager.TryGetBindingMetadata(type.Action.Value, out var metadata) ) {
						 
						 text = UIStringCache.GetSpriteTag( metadata.IconSpriteName ) + "\u00A0" + text;
					}
				}
			}


			// The local labelWithHeader holds the label-with-image element from
			// _labelWithImageFactory.
			var labelWithHeader = _labelWithImageFactory.Create();
			labelWithHeader.Active = true;
			labelWithHeader.TextMesh.Text = text;
			labelWithHeader.Parent = parent;

			// In controller mode the separate Icon object is hidden even when no inline sprite was
			// added, so such a label shows text only.
			if ( isController ) {
				labelWithHeader.Icon.gameObject.SetActive(false);
			}
			else {
				// Outside controller mode, the Icon object is shown and given its sprite only
				// inside the callback passed to Wait. A null sprite from GetInputIcon hides the
				// icon.
				_menuIconFactory.GetInputIcon( type ).Wait( sprite => {
					labelWithHeader.Icon.gameObject.SetActive( sprite != null );
					labelWithHeader.Icon.sprite = sprite;
				} );
			}
			
			// The label is recorded whichever branch ran.
			_labelWithImages.Add( labelWithHeader );
			return labelWithHeader;
		}

		public IDetailsFrameTopHex CreateFrameTopHex( IUITransform parent, Sprite icon ) {
			// The icon is written only when it is not null. A null icon leaves whatever sprite the
			// prefab already has, rather than clearing it.
			var element = _frameTopHexFactory.Create();
			element.Active = true;
			if ( icon != null ) {
				element.Icon.sprite = icon;
			}

			element.Parent = parent;
			_frameTopHexes.Add( element );
			return element;
		}

		public IDetailsFrameTopCircle CreateFrameTopCircle( IUITransform parent, Sprite icon ) {
			// Same null-icon rule as CreateFrameTopHex. The element is recorded for
			// FrameTopCircles instead.
			var element = _frameTopCircleFactory.Create();
			element.Active = true;
			if ( icon != null ) {
				element.Icon.sprite = icon;
			}

			element.Parent = parent;
			_frameTopCircles.Add( element );
			return element;
		}

		public IDetailsSpellHeader CreateSpellHeader( IUITransform parent, string header, string subHeader ) {
			// The header and sub-header strings go into Header and SubHeader, and the element is
			// recorded for SpellHeaders.
			var element = _spellHeaderFactory.Create();
			element.Active = true;
			element.Parent = parent;
			element.Header.Text = header;
			element.SubHeader.Text = subHeader;
			_spellHeaders.Add( element );
			return element;
		}

		public IDetailsTextLeftRight CreateTextLeftRight( IUITransform parent, string leftText, string rightText ) {
			// Parent, active flag and both texts are set, then the element is recorded for
			// TextLeftRights.
			var element = _textLeftRightFactory.Create();
			element.Parent = parent;
			element.Active = true;
			element.LeftTextMesh.Text = leftText;
			element.RightTextMesh.Text = rightText;
			_textLeftRights.Add( element );
			return element;
		}

		public IDetailsEntry CreateEntry( IUITransform parent ) {
			// Only parents the element. It is not switched on here and is not added to any list,
			// so neither Clear nor any getter reaches it.
			var element = _entryFactory.Create();
			element.Parent = parent;

			return element;
		}

		public IDetailsEmptySpace CreateSpace( IUITransform parent, DetailsEmptySpace.DetailsSpaceSize spaceSize ) {
			var element = _emptySpaceFactory.Create();
			element.Parent = parent;

			// The cast needs the element's MonoTransform to be a RectTransform. Otherwise it
			// throws InvalidCastException.
			var rect = ( RectTransform )element.MonoTransform;
			// The enum's numeric value is used as the height. It replaces only the y of sizeDelta
			// and keeps the current width, and it is also written as preferredHeight, so a layout
			// group gives the space the same height.
			rect.sizeDelta = new Vector2( rect.sizeDelta.x, ( int )spaceSize );

			element.LayoutElement.preferredHeight = ( int )spaceSize;
			_emptySpaces.Add( element );
			return element;
		}

		/// <summary>
		/// One factory per details element kind. Each Create method above draws from exactly one of
		/// these and records the result in the matching list.
		/// </summary>
		DetailsHeaderDividerFactory _headerDividerFactory;
		DetailsHeaderWithBackgroundFactory _headerWithBackgroundFactory;
		DetailsHeaderFactory _HeaderFactory;
		DetailsTextWithBackgroundFactory _textWithBackgroundFactory;
		DetailsImageDividerFactory _imageDividerFactory;
		DetailsTextWithVerticalDividerFactory _textWithVerticalDividerFatory;
		DetailsTextWithDividerFactory _textWithDividerFactory;
		DetailsTextWithHeaderFactory _textWithHeaderFactory;
		DetailsLabelWithImageFactory _labelWithImageFactory;
		DetailsFrameTopHexFactory _frameTopHexFactory;
		DetailsFrameTopCircleFactory _frameTopCircleFactory;
		DetailsSpellHeaderFactory _spellHeaderFactory;
		DetailsTextLeftRightFactory _textLeftRightFactory;
		DetailsEntryFactory _entryFactory;
		DetailsEmptySpaceFactory _emptySpaceFactory;
		DetailsSingleTextWithBackgroundFactory _singleTextWithBackgroundFactory;
		DetailsBottomFadeFactory _bottomFadeFactory;
		DetailsUpgradeLevelFactory _upgradeLevelFactory;
		IMenuFactoryCollection _factory;
		IMenuIconFactory _menuIconFactory;

		/// <summary>
		/// The generic controls from here down are created by the wrapped collection and are not
		/// added to any list in this class. They are reached only through the pass-through
		/// GetCreated queries and forgotten through _factory.Clear.
		/// </summary>
		public IUIText CreateText( IUITransform parent, string text ) {
			return _factory.CreateText( parent, text );
		}


		public IUITextMesh CreateTextMesh( IUITransform parent, string text ) {
			return _factory.CreateTextMesh( parent, text );
		}


		public IUIInputField CreateInputField( IUITransform parent, string text, string tooltip, string value,
			Action<IUIInputField> callback = null ) {
			return _factory.CreateInputField( parent, text, tooltip, value, callback );
		}


		public IUITextMeshInputField CreateTextMeshInputField( IUITransform parent, string text, string tooltip,
			string value, Action<IUITextMeshInputField> callback = null ) {
			return _factory.CreateTextMeshInputField( parent, text, tooltip, value, callback );
		}


		public IUITimeInputField CreateTimeInputField( IUITransform parent, string text, string tooltip, int minutes,
			int seconds, Action<IUITimeInputField> callback = null ) {
			return _factory.CreateTimeInputField( parent, text, tooltip, minutes, seconds, callback );
		}


		public IUIButton CreateButton( IUITransform parent, string text, string tooltip, Action callback,
			MenuColor color ) {
			return _factory.CreateButton( parent, text, tooltip, callback, color );
		}


		public IUISlider CreateSlider( IUITransform parent, string text, string tooltip, float startValue,
			float minValue, float maxValue, Action<float> callback ) {
			return _factory.CreateSlider( parent, text, tooltip, startValue, minValue, maxValue, callback );
		}


		public IUIToggle CreateToggle( IUITransform parent, string text, string tooltip, bool startValue,
			Action<bool> callback ) {
			return _factory.CreateToggle( parent, text, tooltip, startValue, callback );
		}


		public IUIDropdown CreateDropdown( IUITransform parent, string text, string tooltip,
			List<UIDropdown.Option> options, int startValue, Action<int> callback ) {
			return _factory.CreateDropdown( parent, text, tooltip, options, startValue, callback );
		}


		public IUITextMeshDropdown CreateTextMeshDropdown( IUITransform parent, string text, string tooltip,
			List<UITextMeshDropdown.Option> options, int startValue, Action<int> callback ) {
			return _factory.CreateTextMeshDropdown( parent, text, tooltip, options, startValue, callback );
		}


		public IUITransform CreateDivider( IUITransform parent, int height ) {
			return _factory.CreateDivider( parent, height );
		}


		/// <summary>
		/// A caller that leaves out spacing gets 8 from this declaration, and that value is passed
		/// on explicitly. The wrapped collection's own default for this parameter never applies
		/// through this path.
		/// </summary>
		public IUITransform CreateHorizontalLayout( IUITransform parent, float spacing = 8 ) {
			return _factory.CreateHorizontalLayout( parent, spacing );
		}


		public IUITransform CreateVerticalLayout( IUITransform parent, float spacing = 8 ) {
			return _factory.CreateVerticalLayout( parent, spacing );
		}


		/// <summary>
		/// preserveAspect works the same way: the true default here is passed on explicitly, so the
		/// wrapped collection's own default never applies through this path.
		/// </summary>
		public IUIImage CreateImage( IUITransform parent, Sprite sprite, bool preserveAspect = true ) {
			return _factory.CreateImage( parent, sprite, preserveAspect );
		}


		public IUIToggle CreateTinyToggle( IUITransform parent, string text, string tooltip, bool startValue,
			Action<bool> callback ) {
			return _factory.CreateTinyToggle( parent, text, tooltip, startValue, callback );
		}
		
		public IUIListView CreateListView(IUITransform parent) {
			return _factory.CreateListView(parent);
		}
	}
}
