/*
 * A text media point in which data.url carries the text itself. No path normalization is done, and
 * DownLoadData writes the value straight into the Text component, which is found once and cached.
 */
using Cysharp.Threading.Tasks;
using QFramework;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class NetText : NetDataBase
    {
        private Text text;

        private Text Text
        {
            get
            {
                if (text == null)
                {
                    text = GetComponent<Text>();
                }

                return text;
            }
        }

        protected override void CheckUrl()
        {
        }

        protected override async UniTask DownLoadData()
        {
            Debug.Log("Set Text");
            Text.text = data.url;
        }
    }
}
