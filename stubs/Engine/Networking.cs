/*
 * Stand-in for the engine's networking (UnityEngine.Networking) and asset loading
 * (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations). This is a
 * one-player host, so the server is always active. Addressable assets are whatever the content side
 * registered at each address; loading completes at once.
 */
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Networking
{
    /// <summary>The server side of the network. This is a one-player host, so it is active.</summary>
    public static class NetworkServer
    {
        public static bool active = true;
    }

    /// <summary>Marks an object as networked. assetId is set to the prefab's name when it is registered.</summary>
    public class NetworkIdentity : MonoBehaviour
    {
        public string assetId;
    }

    /// <summary>The client side of the network: the list of registered prefabs.</summary>
    public static class ClientScene
    {
        public static readonly List<GameObject> prefabs = new List<GameObject>();

        /// <summary>Adds the prefab to the list once and sets its NetworkIdentity's assetId to its name.</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            if (!prefab)
            {
                return;
            }
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (!identity)
            {
                System.Console.Error.WriteLine($"[Error: engine] Could not register '{prefab.name}': it has no NetworkIdentity.");
                return;
            }
            identity.assetId = prefab.name;
            if (!prefabs.Contains(prefab))
            {
                prefabs.Add(prefab);
            }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>Loads assets by address. The content side registers the asset at each address.</summary>
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// The asset at the key (a string address, or an AssetReference's key), already loaded. An
        /// unknown key, or an asset of another type, gives default.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key is AssetReference reference)
            {
                key = reference.RuntimeKey;
            }
            if (key is string address && assets.TryGetValue(address, out Object asset) && asset is TObject found)
            {
                return new AsyncOperationHandle<TObject>(found);
            }
            return new AsyncOperationHandle<TObject>(default);
        }

        /// <summary>Puts an asset at an address (replacing what was there).</summary>
        public static void Register(string key, Object asset)
        {
            assets[key] = asset;
        }

        /// <summary>Forgets every registered asset.</summary>
        public static void Clear()
        {
            assets.Clear();
        }
    }

    /// <summary>A reference to an addressable asset by its key.</summary>
    public class AssetReference
    {
        private readonly string guid;

        public AssetReference()
        {
            guid = "";
        }

        public AssetReference(string guid)
        {
            this.guid = guid ?? "";
        }

        /// <summary>The key to load the asset with: the string given to the constructor.</summary>
        public object RuntimeKey => guid;

        /// <summary>True when the key is not empty.</summary>
        public bool RuntimeKeyIsValid()
        {
            return !string.IsNullOrEmpty(guid);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>A load that has already finished; Result is the asset (or default).</summary>
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result)
        {
            Result = result;
        }

        public TObject Result { get; }

        /// <summary>The loaded asset; the load is always complete.</summary>
        public TObject WaitForCompletion()
        {
            return Result;
        }
    }
}
