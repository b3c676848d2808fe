/*
 * Shows a product label anchored over a world object. ProductPanelData names the product and the
 * target Transform, and SetOrientation runs every frame to place the label at the target's screen
 * point and hide the product button when a Player-layer collider blocks the view. OnOpen resets
 * the buttons and starts GetCommodityData, which fetches the name and price over HTTP and writes
 * them only if no later open or close has cancelled its token. Buttons either open an in-panel
 * detail view or send text through the resolved IDataChannel. An optional list of interactions is
 * stepped through one per click, each followed by a timed wait.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QFramework;
using QFramework.Example;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace BRAMENEX
{
    // Generate Id:c29f7c94-6d5f-4e52-aa93-48e474010605
    public class ProductPanelData : UIPanelData
    {
        public CollectObjectData data;
        /// <summary>
        /// Controls whether the store button shows on open and after the details are closed.
        /// </summary>
        public bool enableShowWindowBtn;
        /// <summary>
        /// When true, ProductBtn opens the in-panel details; when false it goes straight to
        /// ShowDetailsH5.
        /// </summary>
        public bool enableDetails;
        public UnityEvent onFocusEvent;
        /// <summary>
        /// An empty id makes GetCommodityData return at once, leaving the name and price texts
        /// unchanged.
        /// </summary>
        public string product_id;
        /// <summary>
        /// World object the label follows; null or destroyed skips both positioning and the
        /// occlusion check.
        /// </summary>
        public Transform target;
        /// <summary>
        /// Null or empty hides InteractiveButton; otherwise each click runs the current entry and
        /// advances to the next.
        /// </summary>
        public List<ProductInteraction> interactions;
    }
}

namespace BRAMENEX
{
	// Generate Id:c29f7c94-6d5f-4e52-aa93-48e474010605
	[AddComponentMenu("")]
	public class ProductPanel : UIPanel
	{
		/// <summary>
		/// Resolved from MainContainer in OnInit; receives the "open_store" string and serialized
		/// Tap payloads.
		/// </summary>
		private IDataChannel dataChannel;
		private ProductData productData;
		/// <summary>
		/// Replaced on every OnOpen after cancelling the previous source. The token is checked only
		/// after the awaits and is not passed to HttpHelper, so stale results are dropped rather
		/// than aborted.
		/// </summary>
		private CancellationTokenSource commodityCts;
		public const string Name = "ProductPanel";
		
		[SerializeField]
		public RectTransform Pos;
		[SerializeField]
		public Button ShowWindowButton;
		[SerializeField]
		public Button InteractiveButton;
		[SerializeField]
		public Text InteractiveText;
		[SerializeField]
		public Button ProductBtn;
		[SerializeField]
		public Button DetailsBG;
		[SerializeField]
		public RectTransform Details;
		[SerializeField]
		public Text CommodityNameText;
		[SerializeField]
		public Button DetailsBtn1;
		[SerializeField]
		public Button DetailsBtn2;
		[SerializeField]
		public Text Price;

		protected override void OnInit(IUIData uiData = null)
		{
			dataChannel = MainContainer.Container.Resolve<IDataChannel>();
			
			mData = uiData as ProductPanelData ?? new ProductPanelData();
			MessageCenter.AddListenerEvent("RotateScreen", RotateScreen)
				.UnRegisterWhenGameObjectDestroyed(gameObject);
			
			ShowWindowButton.onClick.AddListener(OpenStore);
			ProductBtn.onClick.AddListener(ShowDetails);
			DetailsBtn1.onClick.AddListener(ShowDetailsH5);
			DetailsBtn2.onClick.AddListener(ShowDetailsH5);
			DetailsBG.onClick.AddListener(CloseDetails);
			
		}

		private void RotateScreen(object data, object sender)
		{
			SetOrientation();
		}
		
		/// <summary>
		/// Uploads client data, then outside the editor takes a screenshot and uploads it to get a
		/// URL; in the editor img_url stays null. It then sends a Tap JSON with the product id and
		/// type "product".
		/// </summary>
		public async void ShowDetailsH5()
		{
			ClientManager.Instance.UploadData();
			string url = null;
			if (!Application.isEditor)
			{
				url = await AbstractScreenShot.Instance.ShotAndUploadAsync();
			}
			
			dataChannel.Send(JsonConvert.SerializeObject(new Tap
			{
				tap = new TapData
				{
					id = mData.product_id,type = "product",img_url=url
				}
			}));
		}
		
		
		public void ShowDetails()
		{
			if (mData.enableDetails)
			{
				InteractiveButton.gameObject.SetActive(false);
				DetailsBG.gameObject.SetActive(true);
				ShowWindowButton.gameObject.SetActive(false);
			}
			else
			{
				ShowDetailsH5();
			}

		}
		private void OpenStore()
		{
			ClientManager.Instance.UploadData();
			dataChannel.Send("open_store");
		}

        protected override void OnOpen(IUIData uiData = null)
        {
	        mData = uiData as ProductPanelData ?? new ProductPanelData();
	        
	        SetOrientation();
	        DetailsBG.gameObject.SetActive(false);
	        ShowWindowButton.gameObject.SetActive(mData.enableShowWindowBtn);
	        commodityCts?.Cancel();
	        commodityCts = new CancellationTokenSource();
	        // Not awaited, so OnOpen returns at once while the fetch runs.
	        GetCommodityData(commodityCts.Token);
	        if (mData.interactions != null && mData.interactions.Count > 0)
	        {
		        InteractiveButton.gameObject.SetActive(true);
		        InteractiveButton.onClick.RemoveAllListeners();
		        InteractiveButton.onClick.AddListener(InteractiveEvent);
		        // The interaction cycle restarts at the first entry on each open.
		        interactionIndex = 0;
		        InteractiveText.text = mData.interactions[0].key;
	        }
	        else
	        {
		        InteractiveButton.gameObject.SetActive(false);
	        }
        }

		void CloseDetails()
        {
			if (mData!=null)
			{
				DetailsBG.gameObject.SetActive(false);
				ShowWindowButton.gameObject.SetActive(mData.enableShowWindowBtn);
				if (mData.interactions != null && mData.interactions.Count>0)
				{
					InteractiveButton.gameObject.SetActive(true);
				}
			}
        }
		/// <summary>
		/// Runs every frame while the panel is active, so the label keeps tracking the target as
		/// the camera moves.
		/// </summary>
		private void Update()
		{
			SetOrientation();
		}

		int interactionIndex = 0;
		/// <summary>
		/// Hides the button, invokes the current event, waits time seconds (1.5 becomes 1500 ms),
		/// then advances the index and wraps at Count. With 3 entries, index 2 goes to 3 and then
		/// back to 0.
		/// </summary>
		async void InteractiveEvent()
		{
			InteractiveButton.gameObject.SetActive(false);
			mData.interactions[interactionIndex].interactiveEvent?.Invoke();
			await Task.Delay((int)(mData.interactions[interactionIndex].time*1000));
			// ClearUIComponents nulls the button during the wait, and Unity's null check also
			// catches a destroyed button, so the cycle stops once the panel is gone.
			if (InteractiveButton == null) return;
			interactionIndex++;
			if (!(mData.interactions.Count > interactionIndex))
			{
				interactionIndex = 0;
			}
			
			InteractiveText.text = mData.interactions[interactionIndex].key;
			InteractiveButton.gameObject.SetActive(true);
		}

		void SetOrientation()
		{
			// The implicit bool of a UnityEngine.Object is false for both null and destroyed
			// targets.
			if (Camera.main!=null && mData.target)
			{
				//将Vector3类型的空间坐标转化为Vector3类型的屏幕坐标。
				var screenPos = Camera.main.WorldToScreenPoint(mData.target.position);
				// The screen point in pixels becomes the anchoredPosition directly; depth is
				// dropped in the Vector3-to-Vector2 conversion.
				Pos.anchoredPosition = screenPos;
				
				Ray ray = new Ray(Camera.main.transform.position, mData.target.position - Camera.main.transform.position);
				// The ray runs from the camera toward the target for up to 50 units against the
				// Player layer only; any hit hides the product button.
				if (Physics.Raycast(ray,50f,1 << LayerMask.NameToLayer("Player")))
				{
					ProductBtn.gameObject.SetActive(false);
				}
				else
				{
					ProductBtn.gameObject.SetActive(true);
				}
			}
			
			var isPortrait = ClientManager.Instance.isPortrait;
			if (isPortrait)
			{
				// Portrait shrinks the label to 70% and turns it 90 degrees; landscape restores
				// full scale and no rotation.
				Pos.localScale = Vector3.one * 0.7f;
				Pos.localEulerAngles = new Vector3(0, 0, 90);
			}
			else
			{
				Pos.localScale = Vector3.one;
				Pos.localEulerAngles = Vector3.zero;
			}
		}

		protected override void OnShow()
		{
            
		}

		protected override void OnHide()
		{

		}

		protected override void OnClose()
		{
			commodityCts?.Cancel();
		}

		/// <summary>
		/// Repositions before activating, so the label does not show for a frame at its old place.
		/// </summary>
		public void OpenUI(bool open)
		{
			SetOrientation();
			gameObject.SetActive(open);
		}
		
		private async UniTask GetCommodityData(CancellationToken token= default)
		{
			if (string.IsNullOrEmpty(mData.product_id))
			{
				return;
			}

			
			var product = await HttpHelper.Get<JsonData<ProductData>>(API.BASE_URL + $"spaces/{ClientManager.Instance.spaceId}/products/{mData.product_id}");
			if (token.IsCancellationRequested)
			{
				return;
			}
			if (product?.data!=null)
			{
				productData = product.data;
				CommodityNameText.text = product.data.name;
			}

			// When the product has a shop_good_id, the price is read from message.order_price of
			// the shop API reply; otherwise the product's own price field is used.
			var price = string.Empty;
			if ( !string.IsNullOrEmpty(product?.data?.shop_good_id))
			{
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers.Add("apply-secret", "<SHOP_APPLY_SECRET>");
				var jObject  = await HttpHelper.Get<JObject>($"https://shop.example/api/v1/app/good/{product.data.shop_good_id}", headers);
				if (jObject!=null)
					price = jObject["message"]?["order_price"]?.ToString();
			}
			else
			{
				price = product?.data?.price;
			}

			if (token.IsCancellationRequested)
			{
				return;
			}
			
			// A non-empty price gets a size-40 yuan sign in rich text; an empty or missing price
			// clears the text.
			if (!string.IsNullOrEmpty(price))
			{
				Price.text = "<size=40>￥</size>" + price;
			}
			else
			{
				Price.text = string.Empty;
			}
		}

        protected override void ClearUIComponents()
        {
			Pos = null;
			ShowWindowButton = null;
			InteractiveButton = null;
			InteractiveText = null;
			ProductBtn = null;
			DetailsBG = null;
			Details = null;
			CommodityNameText = null;
			DetailsBtn1 = null;
			DetailsBtn2 = null;
			Price = null;
			
			mData = null;
        }

        public ProductPanelData Data => mData;

        /// <summary>
        /// Lazily created on read; the setter also stores the value in mUIData.
        /// </summary>
        private ProductPanelData mData
        {
            get
            {
                return (mPrivateData == null) ? mPrivateData = new ProductPanelData() : mPrivateData;
            }
            set
            {
                mUIData = value;
                mPrivateData = value;
            }
        }

        private ProductPanelData mPrivateData = null;
    }
}
