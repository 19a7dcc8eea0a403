/*
 * Shows one skill for purchase: a frame chosen by skill variant, the skill icon, its level number,
 * and details computed for the given commander stats attached to the frame.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;


namespace SongsOfConquest.Client.Adventure.UI
{
    public class PurchaseWielderSkillEntry : MonoBehaviour
    {
        [Inject] Common.Skills.ISkillLookup _lookup;

        [SerializeField] Image _icon = default;
        [SerializeField] UITextMesh _levelText = default;
        [SerializeField] UIImage _frame = default;
        [SerializeField] Sprite _normalFrame = default;
        [SerializeField] Sprite _powerFrameFrame = default;
        

        public void SetSkill(Common.Skills.SkillReference skillReference, Common.Gamestate.Commander.ICommanderStats commanderStats)
        {
            var def = _lookup.GetDefinition(skillReference);
            // Any variant other than Normal gets the power frame.
            _frame.Sprite = def.Variant == Common.Skills.SkillVariant.Normal ? _normalFrame : _powerFrameFrame;

            _icon.gameObject.SetActive(true);
            _icon.sprite = def.Icon;
            
            _levelText.Text = skillReference.Level.ToString();

            var skillDetails = _lookup.GetDetails(skillReference, commanderStats);
            _frame.SetDetails(skillDetails);
        }
    }
}
