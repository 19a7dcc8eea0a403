// Stand-in for the game toolkit's player preferences: typed settings kept in the engine's PlayerPrefs.
namespace Fennelia.Utilities
{
    public interface IPlayerPrefs
    {
        int GetInt(string key, int defaultValue = 0);

        void SetInt(string key, int value);

        bool GetBool(string key, bool defaultValue = false);

        void SetBool(string key, bool value);

        void SetString(string key, string value);
    }

    // Bools are stored as the ints 1 and 0.
    public class UnityPlayerPrefs : IPlayerPrefs
    {
        public int GetInt(string key, int defaultValue = 0)
        {
            return UnityEngine.PlayerPrefs.GetInt(key, defaultValue);
        }

        public void SetInt(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(key, value);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return UnityEngine.PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public void SetBool(string key, bool value)
        {
            UnityEngine.PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public void SetString(string key, string value)
        {
            UnityEngine.PlayerPrefs.SetString(key, value);
        }
    }
}
