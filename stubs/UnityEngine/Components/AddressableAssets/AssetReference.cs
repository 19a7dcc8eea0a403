// Stand-in for the addressable asset references: an asset key held as a GUID string; a key is valid when it parses as a GUID.
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public string AssetGUID => m_AssetGUID;

        public object RuntimeKey => m_AssetGUID;

        public bool RuntimeKeyIsValid()
        {
            return Guid.TryParse(m_AssetGUID, out _);
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}
