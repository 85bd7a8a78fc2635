// Stand-in for FishNet, the game's networking library: the network manager's list of spawnable
// prefabs, which numbers each object as it is added.
using System.Collections.Generic;

namespace Il2CppFishNet
{
    public static class InstanceFinder
    {
        public static Managing.NetworkManager NetworkManager { get; set; }
    }
}

namespace Il2CppFishNet.Managing
{
    public sealed class NetworkManager
    {
        public Object.PrefabObjects SpawnablePrefabs { get; } = new();
    }
}

namespace Il2CppFishNet.Managing.Object
{
    public sealed class PrefabObjects
    {
        private readonly List<Il2CppFishNet.Object.NetworkObject> objects = new();
        public int GetObjectCount() => objects.Count;
        public Il2CppFishNet.Object.NetworkObject GetObject(bool asServer, int id) => objects[id];

        /// <summary>Lists the object and gives it its index as PrefabId.</summary>
        public void AddObject(Il2CppFishNet.Object.NetworkObject networkObject, bool checkForDuplicates)
        {
            if (checkForDuplicates && objects.Contains(networkObject)) return;
            networkObject.PrefabId = (ushort)objects.Count;
            objects.Add(networkObject);
        }
    }
}

namespace Il2CppFishNet.Object
{
    public sealed class NetworkObject : UnityEngine.MonoBehaviour
    {
        public ushort PrefabId { get; internal set; } = ushort.MaxValue;
    }
}
