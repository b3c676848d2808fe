/*
 * Abstract networking contract: implementations initialise, join a room from string parameters,
 * spawn and despawn networked objects by asset path, and shut down.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    public abstract class NetworkBridge
    {
        public abstract void Init();
        public abstract Task JoinRoom(params string[] roomInfo);
        public abstract UniTask ShutDown();

        public abstract UniTask<GameObject> Spawn(string assetPath);

        public abstract UniTask Despawn(GameObject go);
    }
}
