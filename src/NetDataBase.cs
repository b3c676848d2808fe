/*
 * Shared base for network media points. Start resolves the material manager and data channel,
 * registers admin handlers for the PORTAL client only and material handlers for every client. It
 * then loads the item from the material manager, or falls back to the serialized data. Each load
 * path ends in SetUrl, which stores the url and then runs the subclass hooks CheckUrl and
 * DownLoadData in that order. A static selected GameObject is shared by all instances, so one
 * media point at a time counts as selected; RayCast and OnEdit set it and an area selection clears
 * it.
 */
using System;
using System.Threading.Tasks;
using Cinemachine;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QFramework;
using QFramework.Example;
using UnityEngine;

namespace BRAMENEX
{
    public abstract class NetDataBase : CRealComponentBase, IRayCastObj
    {
        private IMaterialManager materialManager;
        protected IDataChannel dataChannel;

        public bool repeatId = false;

        /// <summary>
        /// True while any media point is selected, through the GameObject's implicit bool
        /// conversion.
        /// </summary>
        public static bool IsSelect
        {
            get => selectGo;
        }


        public override string prettyName
        {
            get => "Net Media Point";
        }

        public override string tooltip =>
            "Set the media positions and publish the space. Players can trigger interactive effects " +
            " in space. And you can edit the media content through CReal Portal.";

        public override string documentationURL =>
            "https://docs.example/media";

        public Transform editCamera;
        public MaterialItem data;
        private HighLight outline;
        /// <summary>
        /// Shared across every instance of every subclass; holds the currently selected media
        /// point.
        /// </summary>
        private static GameObject selectGo;

        private void OnEnable()
        {
        }

        protected virtual void Reset()
        {
        }

        protected virtual void Awake()
        {
        }


        protected virtual async void Start()
        {

            materialManager = MainContainer.Container.Resolve<IMaterialManager>();
            dataChannel = MainContainer.Container.Resolve<IDataChannel>();

            // The highlight outline starts hidden and is shown only for the PORTAL client below.
            if (TryGetComponent(out outline))
            {
                outline.enabled = false;
            }

            if (ClientManager.Instance.clientType == ClientType.PORTAL)
            {
                if (outline)
                {
                    outline.enabled = true;
                }

                // These admin handlers are registered only for the PORTAL client.
                EnumEventSystem.Global.Register(Command.EDIT_MATERIAL, Edit).UnRegisterWhenGameObjectDestroyed(gameObject);
                EnumEventSystem.Global.Register(Command.CHANGE_MATERIAL_URL, SetMaterial)
                    .UnRegisterWhenGameObjectDestroyed(gameObject);
                
                MessageCenter.AddListenerEvent("admin/material/select", Edit)
                    .UnRegisterWhenGameObjectDestroyed(gameObject);
                MessageCenter.AddListenerEvent("admin/area/select", SelectArea).UnRegisterWhenGameObjectDestroyed(gameObject);
                MessageCenter.AddListenerEvent("admin/material/update", UpdateMaterial)
                    .UnRegisterWhenGameObjectDestroyed(gameObject);
                MessageCenter.AddListenerEvent("admin/camera/reset", ResetCamera)
                    .UnRegisterWhenGameObjectDestroyed(gameObject);
            }

            MessageCenter.AddListenerEvent("UpdateMaterial", UpdateMaterialData)
                .UnRegisterWhenGameObjectDestroyed(gameObject);

            // Unlike the listeners above, these two are not tied to the GameObject's lifetime and
            // are removed in OnDestroy, so any override of OnDestroy must call the base.
            MessageCenter.AddListenerEvent("MaterialItemBtnClick", UpdateItem);
            MessageCenter.AddListenerEvent("OnMaterialChanged", OnMaterialChanged);

            UpdateMaterialData();
        }

        private void ResetCamera(object o, object sender)
        {
            if(ClientManager.Instance.isPureMode) return;
            // Only the selected point sets the focus camera's priority back to 10; pure mode skips
            // this.
            if (selectGo != null && selectGo == gameObject)
            {
                FocusOnCamera.Instance.VirtualCamera.Priority = 10;
            }
        }

        private void SelectArea(object o, object sender)
        {
            selectGo = null;
        }

        /// <summary>
        /// Ignores a repeat hit on the point that is already selected. Otherwise it sends
        /// {request:{function:"admin/material/select", params:{id}, uuid}} to the data channel,
        /// raises the same request as a local notice, and then records this object as selected.
        /// </summary>
        public virtual void RayCast()
        {
            if (gameObject == selectGo) return;
            Debug.Log("选中 " + gameObject.name + "  " + data.id);
            JObject p = new JObject();
            p.Add("id", data.id);

            JObject r = new JObject();
            r.Add("function", "admin/material/select");
            r.Add("params", p);
            r.Add("uuid", IDGenerate.NextID().ToString());

            JObject dat = new JObject();
            dat.Add("request", r);
            dataChannel.SendRequest(dat);
            MessageCenter.SendNotice("admin/material/select",dat,null);
            selectGo = gameObject;
        }

        private async void UpdateMaterial(object o, object sender)
        {
            JObject jObject = o as JObject;
            if (jObject != null)
            {
                await UpdateMaterial(jObject);
            }
        }

        /// <summary>
        /// Applies an admin update only when request.params.id equals this item's id: url first,
        /// then volume, then a success response with the request uuid. Any exception is logged and
        /// answered with code 400 instead. Updates for other ids get no response from this
        /// instance.
        /// </summary>
        protected virtual async Task UpdateMaterial(JObject jObject)
        {
            try
            {
                var selectToken = jObject.SelectToken("request.params.id");
                if (selectToken != null && selectToken.ToString() == data.id)
                {
                    var url = jObject.SelectToken("request.params.url");

                    if (url != null)
                    {
                        Debug.LogError("url 为空");
                        await SetUrl(url.ToObject<string>());
                        
                    }

                    var volume = jObject.SelectToken("request.params.volume");
                    if (volume != null)
                    {
                        await SetVolume(volume.ToObject<float>());
                    }

                    dataChannel.SendResponse(jObject.GetRequestUuid());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                dataChannel.SendResponse(jObject.GetRequestUuid(),400);
            }
        }

        protected virtual async Task SetVolume(float volume)
        {
        }

        /// <summary>
        /// Handles the message form of an edit request; the id comparison here is exact, unlike the
        /// case-insensitive command overload below.
        /// </summary>
        private void Edit(object o, object sender)
        {
            JObject jObject = o as JObject;
            if (jObject != null)
            {
                try
                {
                    var selectToken = jObject.SelectToken("request.params.id");
                    if (selectToken != null && selectToken.ToString() == data.id)
                    {
                        OnEdit();
                        dataChannel.SendResponse(jObject.GetRequestUuid());
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    dataChannel.SendResponse(jObject.GetRequestUuid(),400);
                }
            }
        }

        private void UpdateMaterialData(object o, object sender)
        {
            UpdateMaterialData();
        }

        /// <summary>
        /// Prefers the manager's copy for this id and scene; otherwise it reapplies the serialized
        /// data so its url is still loaded.
        /// </summary>
        private async UniTask UpdateMaterialData()
        {
            MaterialItem materialItem;
            if (materialManager.TryGetMaterial(data.id, data.scene_id, out materialItem))
            {
                await SetData(materialItem);
            }
            else
            {
                SetData(data);
            }
        }

        void SetMaterial(int cmd, object[] obj)
        {
            var changeMaterial = JsonConvert.DeserializeObject<MaterialItem>(obj[0] as string ?? string.Empty);
            if (changeMaterial.id == data.id)
            {
                LogKit.I("修改 区域 " + changeMaterial.area + " " + changeMaterial.name + "  " + changeMaterial.id + " " +
                         data.url+" --->>> "+changeMaterial.url);
                SetUrl(changeMaterial.url);
            }
        }

        private void Edit(int cmd, object[] obj)
        {
            // Matches ids case-insensitively, so "0A" selects the item with id "0a".
            if (data.id.Equals(obj[0].ToString(), StringComparison.OrdinalIgnoreCase))
            {
                OnEdit();
            }
        }


        /// <summary>
        /// Enters edit focus: disables the player camera, passes editCamera to the admin handlers
        /// and sets the focus camera priority to 10. A repeat call on the selected point does
        /// nothing.
        /// </summary>
        void OnEdit()
        {
            if (gameObject == selectGo) return;
            selectGo = gameObject;

            MessageCenter.SendNotice("DisablePlayerCamera", null, null);
            MessageCenter.SendNotice("AdminSelectGo", editCamera, null);
            FocusOnCamera.Instance.VirtualCamera.Priority = 10;
        }


        /// <summary>
        /// Replaces data wholesale with the given item before loading its url; subclasses extend
        /// this to read extra params.
        /// </summary>
        protected virtual async UniTask SetData(MaterialItem item)
        {
            data = item;
            Debug.Log(data.id+"   "+data.mediaType);
            await SetUrl(item.url);
        }

        protected virtual void OnDestroy()
        {
            MessageCenter.RemoveListenerEvent("MaterialItemBtnClick", UpdateItem);
            MessageCenter.RemoveListenerEvent("OnMaterialChanged", OnMaterialChanged);
        }

        protected void OnMaterialChanged(object o, object sender)
        {
            OnMaterialDataChangedData materialData = o as OnMaterialDataChangedData;
            if (data.id == materialData.id)
            {
                data.url = materialData.url;
                // Reactivates the object before loading, so a hidden point shows the new url.
                gameObject.SetActive(true);
                SetUrl(materialData.url);
            }
        }

        protected void UpdateItem(object o, object sender)
        {
            MaterialItem materialData = o as MaterialItem;
            if (data.id == materialData.id)
            {
                if (materialData.show == 1)
                {
                    //图片不重复下载
                    if (data.url != null && data.url.EndsWith((materialData.url)))
                    {
                        return;
                    }

                    SetUrl(materialData.url);
                }
            }
        }
        protected virtual void UpdateItem(string obj)
        {
            MaterialItem materialData = JsonConvert.DeserializeObject<MaterialItem>(obj);
            if (data.id == materialData.id)
            {
                SetUrl(materialData.url);
            }
        }

        /// <summary>
        /// Template step: store the url, let the subclass normalize it, then fetch or apply it.
        /// Overrides add checks before calling this.
        /// </summary>
        public virtual async UniTask SetUrl(string url)
        {
            data.url = url;
            CheckUrl();
            await DownLoadData();
        }

        protected abstract void CheckUrl();

        protected abstract UniTask DownLoadData();

        /// <summary>
        /// Reloads whatever url is currently stored.
        /// </summary>
        public virtual async UniTask Load()
        {
            await SetUrl(data.url);
        }
    }
}
