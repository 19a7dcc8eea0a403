/*
 * Plays spatial hit and destroy feedback for one battle map entity. Injection subscribes it to the
 * battle facade's damage commands, Start posts the entry sound, and OnDestroy unsubscribes. Each
 * damage event aimed at this entity picks the destroy or hit effect and sound, depending on the
 * size left after the hit.
 */
using Fennelia.Cartography;
using Fennelia.Sound;
using SongsOfConquest.Client.Session.Battle.Facade;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using Zenject;

namespace SongsOfConquest.Client.Battle.MapEntities
{
  using SongsOfConquest.Client.Battle.Facade;
  using UnityEngine;

  public class BattleAttackableController : MonoBehaviour
  {
    [SerializeField] private BattleSpecialEffectType _hitEffect;
    [SerializeField] private BattleSpecialEffectType _destroyEffect;
    [SerializeField] private string _entrySoundKey;
    [SerializeField] private string _hitSoundKey;
    [SerializeField] private string _destroySoundKey;
    [SerializeField] private Transform _hitNode;

    [Inject] private IMapEntity _mapEntity;
    [Inject] private IClientBattleFacade _facade;
    [Inject] private ISpecialEffectsManager _effectsManager;
    [Inject] private ISoundManager _soundManager;
    [Inject] private ICartographyConverter _converter;

    [Inject]
    public void Initialize()
    {
      _facade.Commands.OnDamage += HandleDamage;
    }

    private void Start()
    {
      _soundManager.PostEvent(_entrySoundKey);
    }

    private void HandleDamage(OnDamagePayload payload)
    {
      // Only damage aimed at this entity is handled. An attacker id of -1 is skipped because the
      // troop lookup below needs a real troop id.
      if (payload.TargetIsMapEntity && payload.Result.StateId == _mapEntity.Id && payload.AttackerId != -1)
      {
        var attackerPosition = _facade.Troops.Get(payload.AttackerId).Position;
        // The effect is flipped when the attacker's world x is left of this entity. For example,
        // an attacker at x 2 hitting an entity at x 5 gives true.
        var flipEffect = _converter.PointToWorld(attackerPosition).x < transform.position.x;

        if (payload.Result.SizeAfter <= 0)
        {
          _effectsManager.Apply((ushort) _destroyEffect, _hitNode.position, flipEffect);
          _soundManager.PostEvent(_destroySoundKey);
        }
        else
        {
          _effectsManager.Apply((ushort)_hitEffect, _hitNode.position, flipEffect);
          _soundManager.PostEvent(_hitSoundKey);
        }
      }
    }

    public void OnDestroy()
    {
      // OnDestroy can run before injection has set the facade, and unsubscribing through a null
      // facade would throw.
      if (_facade != null)
      {
        _facade.Commands.OnDamage -= HandleDamage;
      }
    }
  }
}
