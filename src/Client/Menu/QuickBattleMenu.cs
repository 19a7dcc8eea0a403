/*
 * Plays the quick-battle popup animation and then marks local human commanders as ready for
 * battle. Show activates the object, posts an enter sound event and starts the Animate coroutine.
 * Animate resets the popup, banners and hourglass, then starts DOTween animations one after
 * another with fixed waits between them. At the end it sends readiness commands using placements
 * from the pre-battle menu. Hide posts an exit sound, snaps the decorations to narrow sizes and
 * deactivates the object.
 */
using System.Collections;
using DG.Tweening;
using Fennelia.Gamestate;
using Fennelia.Sound;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Input;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Cards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class QuickBattleMenu : MonoBehaviour
	{
		[SerializeField] private RectTransform _popupTransform;
		[SerializeField] private RectTransform _topCircleTransform;
		[SerializeField] private RectTransform _hourglass;
		[SerializeField] private RotateSpriteInterval _hourglassRotate;
		[SerializeField] private Banner _attackerBanner;
		[SerializeField] private Banner _defenderBanner;
		[SerializeField] private RectTransform _leftDecorationArm;
		[SerializeField] private RectTransform _rightDecorationArm;
		[SerializeField] private RectTransform _topShadow;
		[SerializeField] private PreBattleMenu _preBattleMenu;
		[SerializeField] private CanvasGroup _popupCanvasGroup;

		/// <summary>
		/// Controller Injections
		/// </summary>
		[Inject] private IClientAdventureFacade _adventureFacade = null;
		[Inject] private ISoundManager _soundManager = null;

		public void Show(ICommanderState attackingCommander, ICommanderState defendingCommander)
		{
			gameObject.SetActive(true);
			_soundManager.PostEvent("Common_QuickBattleEnter");
			StartCoroutine(Animate(attackingCommander, defendingCommander));
		}

		private IEnumerator Animate(ICommanderState attackingCommander, ICommanderState defendingCommander)
		{
			var attackingTeam = _adventureFacade.Teams.Get(attackingCommander.TeamId);
			var defendingTeam = _adventureFacade.Teams.Get(defendingCommander.TeamId);
			
			// Starting 300 units below and fully transparent lets the 0.2 s tweens below slide the
			// popup up to y=0 while it fades in.
			_popupTransform.anchoredPosition = Vector2.down * 300;
			_popupCanvasGroup.alpha = 0;
			
			_attackerBanner.Setup(attackingCommander.TeamId, attackingCommander.TeamFactionIndex, attackingTeam.Color);
			_defenderBanner.Setup(defendingCommander.TeamId, defendingCommander.TeamFactionIndex, defendingTeam.Color);
			_attackerBanner.Hide(true);
			_defenderBanner.Hide(true);
			
			// The hourglass starts hidden at half scale. Later it is enabled and tweened to full
			// scale with an overshoot ease, and its rotation starts only when that scale tween
			// completes.
			_hourglass.gameObject.SetActive(false);
			_hourglass.localScale = Vector3.one * 0.5f;
			
			_popupTransform.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);
			_popupCanvasGroup.DOFade(1, 0.2f).SetEase(Ease.InCubic);
			
			// The waits add up: the arms start at 0.14 s, the banners at 0.24 s, the hourglass at
			// 0.54 s and the readiness commands at 1.14 s.
			yield return new WaitForSeconds(0.14f);
			
			_leftDecorationArm.DOSizeDelta(new Vector2(620, 41), 0.3f).SetEase(Ease.OutQuart);
			_rightDecorationArm.DOSizeDelta(new Vector2(620, 41), 0.3f).SetEase(Ease.OutQuart);
			_topShadow.DOSizeDelta(new Vector2(1140, 27), 0.3f).SetEase(Ease.OutQuart);
			
			yield return new WaitForSeconds(0.1f);
			
			_attackerBanner.Show(false, 0f);
			_defenderBanner.Show(false, 0f);
			
			yield return new WaitForSeconds(0.3f);

			_hourglass.gameObject.SetActive(true);
			_hourglass.DOScale(1, 0.2f).SetEase(Ease.OutBack).OnComplete(startHourGlassRotate);
			
			yield return new WaitForSeconds(0.6f);

			// Each side is checked on its own, so both commanders are marked ready when both teams
			// are local humans. A team with any other mode, or a non-local team, gets no command
			// here.
			if (attackingTeam.AiMode == AiMode.Human && _adventureFacade.Teams.GetIsLocal(attackingTeam.Id))
			{
				_adventureFacade.Commands.SetAsReadyForBattle(attackingCommander.Id,
					_preBattleMenu.AttackerPlacements, true);
			}
			
			if (defendingTeam.AiMode == AiMode.Human && _adventureFacade.Teams.GetIsLocal(defendingTeam.Id))
			{
				_adventureFacade.Commands.SetAsReadyForBattle(defendingCommander.Id,
				_preBattleMenu.DefenderPlacements, true);
			}
		}

		private void startHourGlassRotate()
		{
			_hourglassRotate.StartRotation();
		}

		public void Hide()
		{
			_soundManager.PostEvent("Common_QuickBattleExit");
			// A duration of 0 makes these tweens jump at once to widths narrower than the 620 and
			// 1140 that Animate expands to, so the next Show grows them again.
			_leftDecorationArm.DOSizeDelta(new Vector2(335, 41), 0).SetEase(Ease.OutQuart);
			_rightDecorationArm.DOSizeDelta(new Vector2(335, 41), 0).SetEase(Ease.OutQuart);
			_topShadow.DOSizeDelta(new Vector2(630, 27), 0).SetEase(Ease.OutQuart);
			
			_hourglassRotate.CleanUp();
			// Deactivating the object also stops a running Animate coroutine. If Hide is called
			// before the final step, no readiness command is sent.
			gameObject.SetActive(false);
		}
	}
}
