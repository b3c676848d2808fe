/*
 * A rich-text media point whose own url hooks are empty. A hit runs the base selection and,
 * outside the PORTAL client, sends a click message carrying the scene and item id.
 */
using Cysharp.Threading.Tasks;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class NetRichText : NetDataBase
    {
        protected override void Start()
        {
            base.Start();
        }

        public override void RayCast()
        {
            base.RayCast();
            // Portal users only select the point; the click message is sent only for other
            // clients.
            if (ClientManager.Instance.clientType == ClientType.PORTAL)
            {
                return;
            }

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
