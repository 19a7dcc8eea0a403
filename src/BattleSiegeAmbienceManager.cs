/*
 * Spawns random ambient special effects behind the battlefield in siege battles and destroys
 * itself on any other map type. A countdown fires first after five seconds and then picks each
 * next delay uniformly between the serialized min and max. Each spawn moves a curved-world helper
 * to a random point beyond the far edge of the area of interest and plays a random effect type
 * there.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public class BattleSiegeAmbienceManager : MonoBehaviour
{
    [SerializeField]
    private List<BattleSpecialEffectType> _effects;
    [SerializeField]
    private float _minEffectDelay;
    [SerializeField]
    private float _maxEffectDelay;
    [SerializeField]
    private CurvedWorldTranslatorBehavior _effectTarget;
    [Inject]
    private ISpecialEffectsManager _effectsManager;
    [Inject]
    private IClientBattleFacade _battleFacade;
    [Inject]
    private ICartographyConverter _cartographyConverter;

    private float _effectCountdown = 5f;

    private void Awake()
    {
        if (!_battleFacade.Level.MapType.IsSiege())
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Uses scaled delta time, so the countdown follows Time.timeScale.
        _effectCountdown -= Time.deltaTime;
        if (_effectCountdown <= 0)
        {
            _effectCountdown = Random.Range(_minEffectDelay, _maxEffectDelay);
            SpawnEffect();
        }
    }

    private void SpawnEffect()
    {
        var particlesType = _effects.Random();
        _effectTarget.transform.position = GetRandomWorldPositionInBackground();
        // The position is read again after Refresh, so the effect uses whatever position Refresh
        // leaves on the transform.
        _effectTarget.Refresh();
        _effectsManager.Apply((ushort)particlesType, _effectTarget.transform.position);
    }

    private Vector3 GetRandomWorldPositionInBackground()
    {
        var aoi = _cartographyConverter.AreaOfInterest;
        var x = Random.Range(aoi.xMin, aoi.xMax);
        // x spans the whole area width, while y lies 3 to 23 units past yMax, outside the area of
        // interest on that side.
        var y = Random.Range(aoi.yMax + 3, aoi.yMax + 23);
            
        return (Vector3)_cartographyConverter.PointToWorld(new float2(x, y));
    }
}
