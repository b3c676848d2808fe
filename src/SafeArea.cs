/*
 * Shrinks a RectTransform to a centered area with the aspect ratio of ClientManager.viewport. It
 * runs on Start and on each SetSafeArea notice, and changes nothing while viewport is null.
 */
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class SafeArea : MonoBehaviour
    {
        RectTransform rectTransform;

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            MessageCenter.AddListenerEvent("SetSafeArea", Set);
            Set();
        }

        void OnDestroy()
        {
            MessageCenter.RemoveListenerEvent("SetSafeArea", Set);
        }

        void Set(object data, object sender)
        {
            Set();
        }

        void Set()
        {
            if (ClientManager.Instance.viewport != null)
            {
                Vector2 viewport = ClientManager.Instance.viewport.Value;

                // A viewport wider than the screen gets equal top and bottom margins. Example on a
                // 1000x1000 screen with viewport 16x9: the height is 9*1000/16 = 562.5, so the
                // margin is (1000-562.5)/2 = 218.75 at the top and at the bottom.
                if (viewport.x / viewport.y > (float)Screen.width / Screen.height)
                {
                    var height = viewport.y * Screen.width / viewport.x;
                    height = (Screen.height - height) / 2;
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -height);
                    rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, height);
                }
                else
                {
                    // Otherwise the margins go left and right; viewport 9x16 on the same screen
                    // gives 218.75 on each side.
                    var width = viewport.x * Screen.height / viewport.y;
                    width = (Screen.width - width) / 2;
                    rectTransform.offsetMax = new Vector2(-width, rectTransform.offsetMax.y);
                    rectTransform.offsetMin = new Vector2(width, rectTransform.offsetMin.y);
                }
            }
        }
    }
}
