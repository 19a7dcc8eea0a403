using System;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator
{
    /// <summary>
    /// The army being put together in the army creator: a commander, a faction and a fixed number
    /// of troop slots (an empty slot has size 0). Every change raises OnChanged.
    /// </summary>
    public class ArmyReferenceBuilder
    {
        private readonly TroopReference[] _troops;
        private CommanderReference _commander = CommanderReference.Random;
        private int _faction;

        public ArmyReferenceBuilder(int unitSlotCount)
        {
            _troops = new TroopReference[Mathf.Max(0, unitSlotCount)];
        }

        public event Action OnChanged;

        public int TroopCount => _troops.Length;

        public TroopReference GetTroop(int slot)
        {
            return _troops[slot];
        }

        public void SetTroop(int slot, TroopReference troop)
        {
            _troops[slot] = troop;
            OnChanged?.Invoke();
        }

        public CommanderReference GetCommander()
        {
            return _commander;
        }

        public void SetCommander(CommanderReference commander)
        {
            _commander = commander ?? CommanderReference.Random;
            OnChanged?.Invoke();
        }

        public int GetFaction()
        {
            return _faction;
        }

        public void SetFaction(int faction)
        {
            _faction = faction;
            OnChanged?.Invoke();
        }

        /// <summary>
        /// Takes over the army; troops past the slot count are dropped and missing ones are empty.
        /// </summary>
        public void Replace(ArmyReference army)
        {
            _commander = army?.Commander ?? CommanderReference.Random;
            _faction = army?.Faction ?? 0;
            for (int i = 0; i < _troops.Length; i++)
            {
                _troops[i] = army?.Troops != null && i < army.Troops.Length ? army.Troops[i] : default;
            }
            OnChanged?.Invoke();
        }

        /// <summary>
        /// Empties every troop slot; the commander and faction stay.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_troops, 0, _troops.Length);
            OnChanged?.Invoke();
        }

        public ArmyReference Build()
        {
            return new ArmyReference
            {
                Commander = _commander,
                Faction = _faction,
                Troops = (TroopReference[])_troops.Clone()
            };
        }
    }

    /// <summary>
    /// Keeps built armies under a save key.
    /// </summary>
    public interface IArmySerializer
    {
        void Save(string key, ArmyReference army);

        /// <summary>
        /// An empty army when nothing was saved under the key.
        /// </summary>
        Async<ArmyReference> Load(string key);
    }

    /// <summary>
    /// Keeps armies as JSON in the player preferences.
    /// </summary>
    public class ArmySerializer : IArmySerializer
    {
        private readonly IJsonSerializer _jsonSerializer;

        public ArmySerializer(IJsonSerializer jsonSerializer)
        {
            _jsonSerializer = jsonSerializer;
        }

        public void Save(string key, ArmyReference army)
        {
            PlayerPrefs.SetString(key, _jsonSerializer.ToJson(army));
        }

        public Async<ArmyReference> Load(string key)
        {
            ArmyReference army = null;
            if (PlayerPrefs.HasKey(key))
            {
                try
                {
                    army = _jsonSerializer.FromJson<ArmyReference>(PlayerPrefs.GetString(key));
                }
                catch (Exception exception)
                {
                    Debug.LogWarning($"The saved army '{key}' could not be read: {exception.Message}");
                }
            }
            army ??= new ArmyReference();
            army.Troops ??= new TroopReference[0];
            return Async.MakePrecompleted(army);
        }
    }
}
