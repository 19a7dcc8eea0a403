/*
 * Draws a partner ping on the minimap: two rings grow and fade in a repeating cycle, half a cycle
 * apart. The object destroys itself _lifetime seconds after Awake. Update advances one shared
 * timer and drives both rings from it, and SetColor tints the ping through the TeamColorController
 * on the same object.
 */
using SongsOfConquest.Client.MapEntities;
using UnityEngine;
using UnityEngine.UI;


namespace SongsOfConquest.Client.UI
{
    public class MiniMapHUDPartnerPing : MonoBehaviour
    {
        [SerializeField] private Image _exclamation;

        [SerializeField] private Image _circle1;

        [SerializeField] private Image _circle2;

        [SerializeField] private float _circleSpeed = 2f;

        [SerializeField] private Vector2 _circleScale;

        [SerializeField] private float _lifetime = 15f;

        private float _circleTimer;

        private TeamColorController _teamColorController;
        
        void Awake()
        {
            _teamColorController = GetComponent<TeamColorController>();
            Destroy(gameObject, _lifetime);
        }

        /// <summary>
        /// Advances the cycle by deltaTime times _circleSpeed. Past either end it snaps to the
        /// other end, so a negative speed runs the cycle backwards. Example: t of 0.98, speed 2 and
        /// deltaTime 0.016 give 1.012, which resets to 0.
        /// </summary>
        private float CountTimer(float t)
        {
            t += Time.deltaTime * _circleSpeed;

            if (t > 1) t = 0;
            if (t < 0) t = 1;

            return t;
        }

        private void UpdateCircle(Graphic circle, float t)
        {
            circle.transform.localScale = Vector3.one * Mathf.Lerp(_circleScale.x, _circleScale.y, Fennelia.Utilities.Curves.SineEaseOut.Evaluate(t));

            var circleColor = circle.color;

            // With a forward speed the target alpha is 1 - t, so each ring fades as it grows.
            float a = _circleSpeed >= 0 ? 1 - t : t;
            //Smooths out the otherwise very sharp easing of the alpha
            
            circleColor.a = Mathf.Lerp(circleColor.a, a, Time.deltaTime * 10);

            circle.color = circleColor;
        }

        private void Update()
        {
            _circleTimer = CountTimer(_circleTimer);
            UpdateCircle(_circle1, _circleTimer);
            // The second ring runs half a cycle ahead of the first: a t of 0.7 becomes 1.2, which
            // wraps to 0.2.
            float t2 = _circleTimer + .5f;

            if (t2 > 1) t2 -= 1;
            else if (t2 < 0) t2 += 1;

            UpdateCircle(_circle2, t2);
        }

        public void SetColor(int colorIndex)
        {
            _teamColorController.Color = colorIndex;
        }
    }
}
