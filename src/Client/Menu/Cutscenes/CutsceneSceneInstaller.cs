/*
 * Builds the cutscene's video setup for injection: an AVPro media player created under this
 * installer, and a uGUI display created under the canvas and pointed at that player. The display's
 * CanvasRenderer goes only to CutscenePlayer, the media player only to AVProVideoPlayer, and
 * AVProVideoPlayer is bound once under its interfaces and itself.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Cutscenes
{
	public class CutsceneSceneInstaller : MonoInstaller<CutsceneSceneInstaller>
	{
		[SerializeField] private Canvas _canvas = null;

		[Header("AV Pro")]
		[SerializeField] private GameObject _avProMediaPlayerPrefab = null;
		[SerializeField] private GameObject _avProDisplayPrefab = null;


		public override void InstallBindings()
		{
			// AV Pro Media Player
			GameObject avProGameObject = Instantiate(_avProMediaPlayerPrefab, this.transform);
			RenderHeads.Media.AVProVideo.MediaPlayer avProMediaPlayer =
				avProGameObject.GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();

			GameObject displayGameObject = Instantiate(_avProDisplayPrefab, _canvas.transform);
			RenderHeads.Media.AVProVideo.DisplayUGUI avProDisplay =
				displayGameObject.GetComponent<RenderHeads.Media.AVProVideo.DisplayUGUI>();
			avProDisplay.CurrentMediaPlayer = avProMediaPlayer;
			// As the canvas's first child, the video is drawn first, behind the canvas's other UI.
			avProDisplay.transform.SetAsFirstSibling();

			this.Container.BindInstance(avProDisplay.GetComponent<CanvasRenderer>()).WhenInjectedInto<CutscenePlayer>();
			this.Container.BindInstance(avProMediaPlayer).WhenInjectedInto<AVProVideoPlayer>();
			this.Container.BindInterfacesAndSelfTo<AVProVideoPlayer>().AsSingle();
		}
	}
}
