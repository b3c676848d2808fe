/*
 * Makes a scene object collectible. On start it resolves its services and looks up fresh data for
 * its spot_key. It then swaps in a model fetched from a URL or loaded from an asset bundle, and
 * makes each renderer clickable through a RayCastObj that calls OnCollect. Next it fetches the
 * linked good over HTTP and opens a ProductPanel if the good has a product_id. Update shows that
 * panel only while the player is near and the object is in front of the camera, and an
 * "UpdateCollectObject" message reruns the whole refresh.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using QFramework;
using QFramework.Example;
using Cysharp.Threading.Tasks;

namespace BRAMENEX
{
    /// <summary>
    /// CollectObject组件添加在场景中交互物件上 鼠标单击执行的动作。
    /// </summary>
    [RequireComponent(typeof(FocusOnTarget))]
    [AddComponentMenu("")]
    public class CollectObject : MonoBehaviour
    {
        public bool enableShowWindowBtn = true;
        public bool enableDetails = true;
        public float enableDis = 10;
        public UnityEvent onCollect;
        public bool repeatId = false;
        /// <summary>
        /// Serialized starting value whose spot_key is the lookup key; it is replaced whole when
        /// the material manager returns data for that key.
        /// </summary>
        public CollectObjectData data;
        /// <summary>
        /// Current model instance; each refresh that finds data destroys it and puts a new model
        /// here.
        /// </summary>
        public GameObject obj;
        private FocusOnTarget focusOn;
        private Products products;
        private string productId;
        private GoodData goodData;
        private ProductPanel panel;
        [QFramework.Inject]
        IAssetComponent assetComponent;
        public IMaterialManager materialManager;
        IDataChannel dataChannel;

        void Start()
        {
            // Injection comes first so assetComponent is set before UpdateCollectObjectData may
            // load a bundle prefab.
            QFramework.Example.MainContainer.Container.Inject(this);
            materialManager = QFramework.Example.MainContainer.Container.Resolve<IMaterialManager>();
            dataChannel = QFramework.Example.MainContainer.Container.Resolve<IDataChannel>();
            MessageCenter.AddListenerEvent("UpdateCollectObject", UpdateCollectObjectData);

            // Runs once now, and again whenever the message registered above arrives.
            UpdateCollectObjectData();
            focusOn = GetComponent<FocusOnTarget>();
            focusOn.OnLookAtDone += FocusOn_OnLookAtDone;
            focusOn.OnCancelLookAt += FocusOn_OnCancelLookAt;
        }

        private void OnDestroy()
        {
            MessageCenter.RemoveListenerEvent("UpdateCollectObject", UpdateCollectObjectData);
            // The panel is opened through UIKit rather than as a child, so it is closed here or it
            // would outlive this object.
            if (panel)
            {
                UIKit.ClosePanel(panel);
            }
        }

        private void Update()
        {
            if (panel)
            {
                if (LocalPlayer.Instance.Transform && Camera.main)
                {
                    // Dot product of two unit vectors, so it ranges from -1 to 1; above 0 means
                    // the object lies in front of the camera, and directly behind gives -1.
                    float angle = Vector3.Dot((transform.position - Camera.main.transform.position).normalized, Camera.main.transform.forward.normalized);

                    //交互物与player的距离
                    float dist = Vector3.Distance(LocalPlayer.Instance.Transform.position, this.transform.position);
                    // Distance uses the player while direction uses the camera; with enableDis 10,
                    // a player 8 units away in front shows the panel, and at 12 units it is
                    // hidden.
                    panel.OpenUI(dist < enableDis && angle > 0);
                }
                else
                {
                    // Without a player transform or a main camera the panel is kept hidden.
                    panel.OpenUI(false);
                }
            }
        }

        private void FocusOn_OnCancelLookAt()
        {
        }

        private void FocusOn_OnLookAtDone()
        {
            // Details open only after FocusOnTarget finishes looking at this object, and only if a
            // panel exists.
            if (panel != null) panel.ShowDetails();
        }

        /// <summary>
        /// Adapter with the message listener signature; the message arguments are ignored.
        /// </summary>
        private void UpdateCollectObjectData(object o, object sender)
        {
            UpdateCollectObjectData();
        }

        /// <summary>
        /// Declared async void, so callers never wait on it; the good lookup at the end starts only
        /// after the model step is done.
        /// </summary>
        async void UpdateCollectObjectData()
        {
            var collectObjectData = materialManager.GetCollectObjectByKey(data.spot_key);
            if (collectObjectData != null)
            {
                data = collectObjectData;
                // The old model is removed before the new one arrives, so the spot stays empty
                // while a network model downloads.
                Destroy(obj);
                // 要采用网络模型
                if (!string.IsNullOrEmpty(data.object_url))
                {
                    Debug.Log(gameObject.name + "  " + data.object_url);
                    obj = await HttpHelper.GetModel(data.object_url);
                    obj.SetActive(true);
                    Debug.Log(gameObject.name + "    " + obj.name + "  " + data.object_url);
                }
                else if (!string.IsNullOrEmpty(data.object_key))
                {
                    // The prefab path is built from object_key; for example, key vase gives
                    // Assets/AssetBundles/Collection/vase.prefab, which is then instantiated.
                    obj = Instantiate(assetComponent.Load<GameObject>("Assets/AssetBundles/Collection/" + data.object_key + ".prefab"));
                }
                if (obj != null)
                {
                    // Reparenting and zeroing the local transform puts the model exactly at this
                    // object's pivot and orientation.
                    obj.transform.parent = transform;
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = Quaternion.identity;
                    // The search starts from this object, so every renderer under it gets a
                    // RayCastObj wired to OnCollect and a MeshCollider for ray hits, not only the
                    // new model's renderers.
                    Renderer[] rds = GetComponentsInChildren<Renderer>();
                    foreach (Renderer rd in rds)
                    {
                        var cs = rd.gameObject.AddComponent<RayCastObj>();
                        cs.rayCastEvent.AddListener(OnCollect);
                        rd.gameObject.AddComponent<MeshCollider>();
                    }
                    // Products on the model root supplies the interaction list that is handed to
                    // the panel.
                    products = obj.GetComponent<Products>();
                }
            }
            // Runs even when no new data was found, using the data already held.
            GetGoodInfo();
        }

        async UniTask GetGoodInfo()
        {
            // Any earlier panel is closed first, so one object never shows two panels.
            if (this.panel != null)
            {
                UIKit.ClosePanel(this.panel);
            }
            if (string.IsNullOrEmpty(data.good_id))
            {
                return;
            }
            // The request path uses the current spaceId and good_id; space 1 and good 42 give
            // spaces/1/good/42 after API.BASE_URL.
            JsonData<GoodData> good = await HttpHelper.Get<JsonData<GoodData>>(API.BASE_URL + string.Format("spaces/{0}/good/{1}", ClientManager.Instance.spaceId, data.good_id));
            if (this && this.data != null && good?.data != null)
            {
                this.goodData = good.data;
                this.productId = this.goodData.product_id;
                if (!string.IsNullOrEmpty(this.goodData.product_id))
                {
                    ProductPanelData productPanelData = new ProductPanelData
                    {
                        data = this.data,
                        target = transform,
                        enableDetails = enableDetails,
                        enableShowWindowBtn = enableShowWindowBtn,
                        interactions = this.products != null ? this.products.interactions : null,
                        product_id = this.productId
                    };
                    // Multiple lets every collectible keep its own ProductPanel open at the same
                    // time.
                    this.panel = UIKit.OpenPanel<ProductPanel>(productPanelData, PanelOpenType.Multiple);
                }
            }
        }

        /// <summary>
        /// 单击执行的动作
        /// </summary>
        public virtual async void OnCollect()
        { }
    }
}
