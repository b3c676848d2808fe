/*
 * A multi-image media point whose own url hooks are empty, so SetUrl only stores the url. A hit
 * runs the base selection and then sends a click message with the scene and item id.
 */
using Cysharp.Threading.Tasks;
using QFramework;
using QFramework.Example;
using UnityEngine;
using Newtonsoft.Json;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class NetImages : NetDataBase
    {
        protected override void Start()
        {
            base.Start();
        }

        public override void RayCast()
        {
            base.RayCast();
            // Resolved here as well, so a hit before Start has run still has a channel.
            dataChannel = MainContainer.Container.Resolve<IDataChannel>();
            dataChannel.Send("click:" + Newtonsoft.Json.JsonConvert.SerializeObject(
                new RichTextData() {scene_id = data.scene_id, id = data.id}));
        }

        protected override void CheckUrl()
        {
        }

        protected override async UniTask DownLoadData()
        {
        }
    }
}
