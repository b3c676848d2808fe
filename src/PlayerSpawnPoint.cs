/*
 * Places the local player at this point when the scene starts, and also teleports the player here
 * on switchScene notices named spawnPoint. Start waits for the local player, subscribes to the
 * LocalPlayerJoin and switchScene notices, records the scene name through ClientManager, runs
 * Teleport once and then sends unity_finish on the data channel. Teleport does one of three
 * things: it forwards a pending initial point name as a switchScene notice, it defers to the guide
 * points in Task mode, or it places the player at a random ground position near this point. The
 * init flag limits that last placement to once per component.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using QFramework.Example;
using UnityEngine;

namespace BRAMENEX
{
    public class PlayerSpawnPoint : CRealComponentBase
    {
        bool init;
        private const string pointName = "spawnPoint";
        private IDataChannel dataChannel;
        [Range(1f, 10f)]
        public float _Radius = 3.0f;

        public override string prettyName => "Player Spawn Point ";

        public override string tooltip =>
            "The player enters the space will be spawn at this point. And only one point supported in a space.";

        public override string documentationURL => "https://docs.example/player-spawn-point";


        private async void Start()
        {
            dataChannel = MainContainer.Container.Resolve<IDataChannel>();
            // Teleport reads LocalPlayer.Instance, so the subscriptions and the first teleport
            // wait until it exists.
            await UniTask.WaitUntil(()=>LocalPlayer.Instance != null);
            // This subscription is released when the object is destroyed; the switchScene one is
            // removed by hand in OnDestroy.
            MessageCenter.AddListenerEvent("LocalPlayerJoin", Init).UnRegisterWhenGameObjectDestroyed(gameObject);
            MessageCenter.AddListenerEvent("switchScene",Teleport);
            ClientManager.Instance.SaveData("scene",gameObject.scene.name);
            Teleport();
            dataChannel.Send("unity_finish");
        }


        private void OnDestroy()
        {
            MessageCenter.RemoveListenerEvent("switchScene",Teleport);
            
        }

        void Init(object data, object sender)
        {
            Debug.Log("PlayerSpawnPoint Init "+gameObject.scene.name);
            Teleport();
            
        }
        public void Teleport()
        {
            // Only a completed free-walk placement sets init. A missing player transform, a
            // forwarded point name or Task mode leave it false, so a later LocalPlayerJoin call
            // tries again.
            if(init) return;
            if (LocalPlayer.Instance.Transform == null) return;
            
            bool jump = false;
            if (!String.IsNullOrEmpty(ClientManager.Instance.initInfo.point_name))
            {
                Debug.Log("point_name "+ClientManager.Instance.initInfo.point_name);
                // Clearing point_name after sending makes this forwarding happen once. If the name
                // is spawnPoint, the notice comes back to this component's own switchScene
                // handler.
                MessageCenter.SendNotice("switchScene","{\"name\":\""+ClientManager.Instance.initInfo.point_name+"\"}");
                ClientManager.Instance.initInfo.point_name = null;
                jump = true;
            }

            if (ClientManager.Instance.playMode == PlayMode.Task)
            {
                GuidePointManager.Instance.TeleportToNearestPoint();
            }
            else
            {
                if(jump) return;
                if (ClientManager.Instance.savedSceneName == gameObject.scene.name)
                {
                    if (ClientManager.Instance.savedPos != null)
                    {
                        // This moves the spawn point itself, so later switchScene teleports to
                        // spawnPoint also use the saved position.
                        transform.position = ClientManager.Instance.savedPos.Value;
                        transform.eulerAngles = ClientManager.Instance.savedRot.Value;
                    }
                }
                Vector3 pos = transform.position;
                RandomPos(ref pos);
                LocalPlayer.Instance.Teleport(pos, transform.rotation);
                init = true;
            }

        }

        void Teleport(object  data, object sender)
        {
            ChangeSceneData csd = JsonConvert.DeserializeObject<ChangeSceneData>(data.ToString());
            // Only notices naming spawnPoint are handled, and the player goes to the exact point
            // without the random offset.
            if (csd.name == pointName)
            {
                LocalPlayer.Instance.Teleport(transform.position, transform.rotation);
            }
        }

        private void RandomPos(ref Vector3 srcPos)
        {
   
            // A negative radius set from code is flipped; in the inspector, the range keeps it
            // between 1 and 10.
            if (_Radius < 0)
            {
                _Radius = -_Radius;
            }
            // The offset is uniform in a square of side 2r, not a circle. Example: a point at (0,
            // 5, 0) with radius 3 and offsets 1.2 and -2 gives (1.2, 5, -2); a downward ray
            // hitting a floor at height 0 then gives (1.2, 0, -2).
            srcPos.x += UnityEngine.Random.Range(-_Radius, _Radius);
            srcPos.z += UnityEngine.Random.Range(-_Radius, _Radius);
            RaycastHit hit;
            // The ray starts at the point's own height, so only ground below it is found. With no
            // hit, the offset position is used unchanged.
            if (Physics.Raycast(srcPos, Vector3.down, out hit)) 
            {
                srcPos = hit.point;
            }  
        }
    }
}
