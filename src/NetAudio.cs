/*
 * Plays a MaterialItem's audio on the required AudioSource. A new url must pass the client
 * whitelist check before the base flow stores it, expands a bare file name into a local path, and
 * downloads and plays the clip. Volume arrives on a 0–100 scale, from the item's params or from
 * scene-volume messages, and is divided by 100 for the AudioSource. A BGMSwitch message starts or
 * stops playback.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    [RequireComponent(typeof(AudioSource))]
    public class NetAudio : NetDataBase
    {
        private AudioSource m_AudioSource;

        /// <summary>
        /// Looks up the AudioSource once and caches it.
        /// </summary>
        public AudioSource AudioSource
        {
            get
            {
                if (m_AudioSource == null)
                {
                    m_AudioSource = GetComponent<AudioSource>();
                }

                return m_AudioSource;
            }
        }

        public override async UniTask SetUrl(string url)
        {
            
            if (await ClientManager.Instance.CheckUrlWhiteList(url))
            {
                await base.SetUrl(url);
            }
            else
            {
                // A rejected url is only logged; data.url keeps its previous value.
                Debug.LogError(gameObject.name+" "+data.id+" "+data.url + " 不在白名单中");
            }
        }

        protected override void CheckUrl()
        {
            // A value with no '/' is treated as a file name, so "a.mp3" becomes AssetsFolder +
            // AudioFolder + "a.mp3"; null is left alone.
            if (data.url != null && data.url.IndexOf('/') < 0)
            {
                data.url = LocalFilePath.AssetsFolder + LocalFilePath.AudioFolder + data.url;
            }
        }

        protected override async UniTask DownLoadData()
        {
            AudioSource.clip = await HttpHelper.DownLoadAudio(data.url);
            AudioSource.Play();
        }

        protected override async UniTask SetData(MaterialItem item)
        {
            await base.SetData(item);

            // The volume parameter is a string: "50" parses to 50 and sets volume 0.5, while an
            // unparsable value leaves the volume unchanged.
            if (item.@params != null && item.@params.TryGetValue("volume", out var value))
            {
                if (float.TryParse(value, out var f))
                {
                    SetVolume(f);
                }
            }
        }

        protected override Task SetVolume(float volume)
        {
            AudioSource.volume = volume / 100f;
            return base.SetVolume(volume);
        }

        public override async UniTask Load()
        {
            await base.Load();
        }

        protected override async void Start()
        {
            base.Start();
            MessageCenter.AddListenerEvent("SetSceneVolume", SetSceneVolume)
                .UnRegisterWhenGameObjectDestroyed(gameObject);
            MessageCenter.AddListenerEvent("BGMSwitch", BGMSwitch)
                .UnRegisterWhenGameObjectDestroyed(gameObject);
        }

        private void BGMSwitch(object data, object sender)
        {
            if ((bool) data)
            {
                AudioSource.Play();
            }
            else
            {
                AudioSource.Stop();
            }
        }

        private void SetSceneVolume(object data, object sender)
        {
            // The payload must be a boxed int; 80 gives a volume of 0.8.
            AudioSource.volume = (int) data / 100f;
        }

    }
}
