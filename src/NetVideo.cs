/*
 * A video-backed media point that drives an injected IVideoPlayer on the renderer's texture slots.
 * Start injects and initialises the player before base.Start, because the base Start loads the
 * item at once and that load reaches DownLoadData, which uses the player. A new url must pass the
 * client whitelist, while a null or empty url stops playback without the check.
 */
using Cysharp.Threading.Tasks;
using QFramework;
using QFramework.Example;
using UnityEngine;


namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class NetVideo : NetDataBase
    {
        [Inject]
        public IVideoPlayer VlcPlayer;

        /// <summary>
        /// Texture property names the player writes to. The default is _MainTex, and Reset switches
        /// to _BaseMap when the material has it.
        /// </summary>
        [MaterialTextureName] public string[] materialPropertys = new[] {"_MainTex"};

        protected override void Reset()
        {
            base.Reset();

            Renderer r = GetComponent<Renderer>();
            if (r != null)
            {
                if (r.sharedMaterial != null)
                {
                    Material m = r.sharedMaterial;
                    string[] mat = m.GetTexturePropertyNames();
                    int ix = System.Array.IndexOf(mat, "_BaseMap");
                    if (ix >= 0)
                    {
                        materialPropertys = new[] {"_BaseMap"};
                    }
                }
            }
        }

        protected override async void Start()
        {
            MainContainer.Container.Inject(this);
            Debug.Log($"Inject {VlcPlayer != null}");
            VlcPlayer?.Init(gameObject, materialPropertys);
            MessageCenter.AddListenerEvent("SetSceneVolume", SetSceneVolume)
                .UnRegisterWhenGameObjectDestroyed(gameObject);
            // Kept last so the player exists when the base load calls DownLoadData.
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The base cleanup removes the manually added listeners before the player is disposed.
            VlcPlayer?.Dispose();
        }

        protected override void UpdateItem(string obj)
        {
            base.UpdateItem(obj);
        }

        public override async UniTask SetUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                // An empty url is stored and stops playback without a whitelist round trip.
                data.url = url;
                VlcPlayer?.Stop();
                return;
            }

            if (await ClientManager.Instance.CheckUrlWhiteList(url))
            {
                await base.SetUrl(url);
            }
            else
            {
                Debug.LogError(gameObject.name+" "+data.id+" "+data.url + " 不在白名单中");
            }
        }

        private void SetSceneVolume(object o, object sender)
        {
            Debug.Log($"volume {o}");
            VlcPlayer?.SetVolume((int) o);
        }


        protected override void CheckUrl()
        {
            // A bare file name such as "clip.mp4" becomes AssetsFolder + VideoFolder + "clip.mp4".
            if (data.url != null && data.url.IndexOf('/') < 0)
            {
                data.url = LocalFilePath.AssetsFolder + LocalFilePath.VideoFolder + data.url;
            }
        }

        protected override async UniTask DownLoadData()
        {
            if (!string.IsNullOrEmpty(data.url))
            {
                Debug.Log("vlc 播放 " + data.url);
                VlcPlayer?.Open(data.url);
                // The player receives the scene volume multiplied by 100 and cast to int, so 0.75
                // becomes 75 and 0.755 is truncated to 75.
                VlcPlayer?.SetVolume((int) (ClientManager.Instance.SceneVolume*100));
            }
            else
            {
                VlcPlayer?.Stop();
            }
        }
    }
}
