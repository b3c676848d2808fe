/*
 * A video-backed media point that reacts to focus from the required FocusOnTarget. Gaining focus
 * sends a click message with the scene and item id and hides the regular UI bars. Losing focus
 * restores those bars and hides the 3D media panel. A "view_item_end" message whose
 * request.params.id equals this item's id cancels the focus.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BRAMENEX
{
    [RequireComponent(typeof(FocusOnTarget))]
    [AddComponentMenu("")]
    public class Net3dMedia : NetVideo
    {
        private FocusOnTarget focusOn;

        protected override void Start()
        {
            base.Start();
            focusOn = GetComponent<FocusOnTarget>();
            // Subscribed after base.Start, so dataChannel, which OnFocus uses, has already been
            // resolved.
            focusOn.OnLookAt += OnFocus;
            focusOn.OnCancelLookAt += OnCancelFocus;
            MessageCenter.AddListenerEvent("view_item_end", LookAtEnd).UnRegisterWhenGameObjectDestroyed(gameObject);
        }

        void LookAtEnd(object o, object sender)
        {
            JObject jObject = o as JObject;
            if (jObject != null)
            {
                var select = jObject.SelectToken("request.params.id");
                // Messages for other items are ignored; the id is compared as a string.
                if (select != null && select.ToString() == data.id)
                {
                    focusOn.CancelLookAt();
                }
            }
        }

        private void OnCancelFocus()
        {
            ClientManager.Instance.ShowComponents("functionalBar", "social",
                "model",
                "settingCommonBar", "billboard");
            ClientManager.Instance.HideComponents("threeDMedia");
        }

        void OnFocus()
        {
            dataChannel.Send("click:" + Newtonsoft.Json.JsonConvert.SerializeObject(
                new RichTextData() {scene_id = data.scene_id, id = data.id}));
            ClientManager.Instance.HideComponents("functionalBar", "social",
                "model",
                "settingCommonBar", "billboard");
        }
    }
}
