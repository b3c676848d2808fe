/*
 * Drives the in-game map UI: a corner minimap, a full-map mode with teleport buttons and a close
 * button, and a bird's-eye toggle. OnInit registers MessageCenter listeners and button handlers,
 * and OnClose removes the same listeners, so the panel reacts to notices such as
 * "SetMapTeleportBtn" and "TeleportToPos" only while it is alive. Visibility of the minimap,
 * bird-view button and minimap camera follows ClientManager.Instance.SceneMapSetting and is
 * reapplied on every scene load. OpenMap is the central switch: it flips openMap, toggles the
 * widgets and broadcasts "OpenMap" and "OpenBirdView" notices for other listeners.
 */
using DG.Tweening;
using QFramework;
using QFramework.Example;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace BRAMENEX
{
	// Generate Id:c6e42815-7e07-4c52-aeac-535397d0d29d
	[AddComponentMenu("")]
	public class MapPanel : UIPanel
	{   
		/// <summary>
		/// True while the full map is shown; the minimap is hidden and the close and teleport
		/// buttons are shown for as long as it stays true.
		/// </summary>
		private bool openMap = false;
		private bool openBirdViewMap = false;
		
		/// <summary>
		/// When set, OnScreenRotate returns early and the minimap keeps whatever anchor, pivot and
		/// rotation it already has.
		/// </summary>
		public bool lockMinimapPos;
		/// <summary>
		/// Loaded from Resources in OnInit and instantiated once for each "SetMapTeleportBtn"
		/// notice accepted by SetBtns.
		/// </summary>
		private GameObject mapBtnPrefab;
		/// <summary>
		/// Found with FindObjectOfType on the first scene load; Unity's null check also treats a
		/// destroyed camera as null, so a later load searches again.
		/// </summary>
		private MiniMap miniMapCam;
		public const string Name = "MapPanel";
		
		[SerializeField]
		public RectTransform MiniMap;
		[SerializeField]
		public Button MapBtn;
		[SerializeField]
		public RawImage MiniMapRawImage;
		[SerializeField]
		public Button ZoomIn;
		[SerializeField]
		public Button ZoomOut;
		[SerializeField]
		public RawImage RawImage;
		[SerializeField]
		public RectTransform MapBtns;
		[SerializeField]
		public Button CloseMapBtn;
		[SerializeField]
		public Button BirdViewBtn;
		[SerializeField]
		public CanvasGroup Fade;


		protected override async void OnInit(IUIData uiData = null)
		{
            // Any uiData that is not a MapPanelData is replaced by an empty one, so mData is never
            // null afterwards.
            mData = uiData as MapPanelData ?? new MapPanelData();
            mapBtnPrefab = Resources.Load<GameObject>("MapTeleportBtn");
			
			
			MessageCenter.AddListenerEvent("SetMapTeleportBtn", SetBtns);
			MessageCenter.AddListenerEvent("SetMapCloseBtnPos", SetMapCloseBtnPos);
			MessageCenter.AddListenerEvent("TeleportToPos", CloseMap);
			MessageCenter.AddListenerEvent("SetSafeArea", SetMinimapPos);
			MessageCenter.AddListenerEvent("Orientation", OnScreenRotate);
			
		
			// Subscribed here and removed in OnClose; each load clears the old teleport buttons
			// and reapplies the scene's map settings.
			SceneManager.sceneLoaded += SceneManagerOnsceneLoaded;
			
			ZoomIn.onClick.AddListener(ZoomInMiniMap);
			ZoomOut.onClick.AddListener(ZoomOutMiniMap);
			
			MapBtn.onClick.AddListener(() => OpenMap(true));
			CloseMapBtn.onClick.AddListener(() => OpenMap(false));
			BirdViewBtn.onClick.AddListener(OpenBirdView);

			// openMap is still false here, so the panel starts with the close button and the
			// teleport button container hidden.
			CloseMapBtn.gameObject.SetActive(openMap);
			MapBtns.gameObject.SetActive(false);
		}

        protected override void OnOpen(IUIData uiData = null)
        {
        }

        protected override void OnShow()
		{
        
        }

        protected override void OnHide()
        {
        }

		protected override void OnClose()
        {
			MessageCenter.RemoveListenerEvent("SetMapTeleportBtn", SetBtns);
			MessageCenter.RemoveListenerEvent("SetMapCloseBtnPos", SetMapCloseBtnPos);
			MessageCenter.RemoveListenerEvent("TeleportToPos", CloseMap);
			MessageCenter.RemoveListenerEvent("SetSafeArea", SetMinimapPos);
			MessageCenter.RemoveListenerEvent("Orientation", OnScreenRotate);
            SceneManager.sceneLoaded -= SceneManagerOnsceneLoaded;
        }
		
		/// <summary>
		/// Portrait places the minimap at the top-left corner turned 90 degrees; landscape places
		/// it at the top-right corner unrotated. Both use pivot (1,1) and a zero anchoredPosition,
		/// so the pivot sits exactly on the anchor.
		/// </summary>
		private void OnScreenRotate(object data, object sender)
		{
			Debug.Log("OnScreenRotate");
			if (lockMinimapPos)
			{
				return;
			}
			var isPortrait = ClientManager.Instance.isPortrait;
			if (isPortrait )
			{
				MiniMap.SetAnchor(AnchorPresets.TopLeft);// 设置左上角锚点对齐
				MiniMap.pivot = Vector2.one; // 设置轴心点
				MiniMap.anchoredPosition = Vector2.zero; // 设置位置
				MiniMap.eulerAngles = new Vector3(0, 0, 90);
			}
			else
			{
				MiniMap.SetAnchor(AnchorPresets.TopRight);// 设置右上角锚点对齐
				MiniMap.pivot = Vector2.one; // 设置轴心点
				MiniMap.anchoredPosition = Vector2.zero; // 设置位置
				MiniMap.eulerAngles = Vector3.zero;
			}
		}
		
		private void SetMinimapPos(object data, object sender)
		{
			var minimapSize = ClientManager.Instance.minimapSize;
			if (minimapSize==null)
			{
				return;
			}
		}
		/// <summary>
		/// Converts the target's world x and z into a pixel offset from the map camera's view
		/// centre. Example: orthographicSize 10 on a 1920x1080 screen makes the half-width
		/// 10*1920/1080 ≈ 17.78 world units, so a target 5 units right gives x ≈ 5/17.78*960 ≈ 270,
		/// and 5 units forward gives y = 5/10*540 = 270. Data that is not a Transform is ignored.
		/// </summary>
		private void SetMapCloseBtnPos(object data, object sender)
		{
			var position = data as Transform;
			if (position != null)
			{
				//计算X 得到 UGUI位置
				var x = (position.position.x - MapCamera.Instance.transform.position.x) / (MapCamera.Instance.Camera.orthographicSize  * Screen.width / Screen.height) * Screen.width / 2;
				var y = (position.position.z - MapCamera.Instance.transform.position.z) /  MapCamera.Instance.Camera.orthographicSize * Screen.height / 2;
				//设置按钮位置
				CloseMapBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
			}
		}
		
		/// <summary>
		/// Shows the close button so the player has a way out of bird view.
		/// </summary>
		private void OpenBirdView()
		{
			MessageCenter.SendNotice("OpenBirdView", true, null);
            if (CloseMapBtn !=null)
                CloseMapBtn.gameObject.SetActive(true);
		}

		/// <summary>
		/// Handles "TeleportToPos" only when the notice has no sender. It closes the map and bird
		/// view, then fades Fade to opaque over 0.5 s, waits 500 ms, fades back over 0.5 s and
		/// deactivates Fade once the second tween completes.
		/// </summary>
		private async void CloseMap(object data,object sender)
		{
			if (sender!=null)
			{
				return;
			}
			OpenMap(false);
			MessageCenter.SendNotice("OpenBirdView", false, null);
			if (Fade!=null)
			{
				Fade.gameObject.SetActive(true);
				// SetTarget ties the tween to Fade, so DOTween can find or kill it by that target.
				DOTween.To(() => Fade.alpha, x => Fade.alpha = x, 1f, 0.5f).SetTarget(Fade);
				await Task.Delay(500);
				DOTween.To(() => Fade.alpha, x => Fade.alpha = x, 0f, 0.5f).SetTarget(Fade).onComplete += () =>
				{
					Fade.gameObject.SetActive(false);
				};
			}
			
			
		}
		/// <summary>
		/// Unity's Destroy takes effect at the end of the frame, so childCount stays the same
		/// during the loop and the index walk reaches every child.
		/// </summary>
		private void SceneManagerOnsceneLoaded(Scene arg0, LoadSceneMode arg1)
		{
			
			if (MapBtns != null)
			{
				for (int i = 0; i < MapBtns.childCount; i++)
				{
					Destroy(MapBtns.GetChild(i).gameObject);
				}
			}
			
			if (MiniMap!=null)
				MiniMap.gameObject.SetActive(ClientManager.Instance.SceneMapSetting.miniMap == MiniMapType.打开);
			
			if (BirdViewBtn!=null)
				BirdViewBtn.gameObject.SetActive(ClientManager.Instance.SceneMapSetting.birdViewMap==BirdViewType.默认模式);
			
			if (miniMapCam == null) miniMapCam = FindObjectOfType<MiniMap>();
			if (miniMapCam!=null)
				miniMapCam.gameObject.SetActive(ClientManager.Instance.SceneMapSetting.miniMap == MiniMapType.打开);
		}
		
		/// <summary>
		/// Adds teleport buttons only in 文字提示模式; other map types and data that is not a
		/// TeleportPoint are ignored. Buttons accumulate until the next scene load destroys them.
		/// </summary>
		private void SetBtns(object data, object sender)
		{
			if (MapBtns!=null && ClientManager.Instance.SceneMapSetting!=null)
			{
				if (ClientManager.Instance.SceneMapSetting.mapType == MapType.文字提示模式)
				{
					var teleportPoint = data as TeleportPoint;
					if (teleportPoint != null)
					{
						var btnObj = Object.Instantiate(mapBtnPrefab, MapBtns);
						btnObj.GetComponent<MapTeleportBtn>().SetMessage(teleportPoint);
					}
				}
			}
		}

		
		/// <summary>
		/// Returns early when the scene's mapType is 关闭, so the map buttons do nothing there.
		/// Closing the map shows the minimap again only if the scene enables it.
		/// </summary>
		private void OpenMap(bool open)
		{
			if (ClientManager.Instance.SceneMapSetting.mapType == MapType.关闭)
			{
				return;
			}
			
			openMap = open;
			
			if (MiniMap!=null)
				MiniMap.gameObject.SetActive(!openMap && ClientManager.Instance.SceneMapSetting.miniMap == MiniMapType.打开);
			
			if (CloseMapBtn!=null)
				CloseMapBtn.gameObject.SetActive(openMap);
			
			if (MapBtns != null)
				MapBtns.gameObject.SetActive(openMap);

			// Opening or closing the map turns bird view off, but only when a bird-view button
			// exists.
			if (BirdViewBtn!=null)
				MessageCenter.SendNotice("OpenBirdView", false, null);
			
			MessageCenter.SendNotice("OpenMap", openMap, null);
		}
		void ZoomOutMiniMap()
		{
			MessageCenter.SendNotice("ZoomOutMiniMap", null, null);
		}
		
		void ZoomInMiniMap()
		{
			MessageCenter.SendNotice("ZoomInMiniMap", null, null);
		}

		/// <summary>
		/// Assigning null through the mData setter also clears mUIData; the next read of mData
		/// creates a fresh empty MapPanelData.
		/// </summary>
		protected override void ClearUIComponents()
		{
			MiniMap = null;
			MapBtn = null;
			MiniMapRawImage = null;
			ZoomIn = null;
			ZoomOut = null;
			RawImage = null;
			MapBtns = null;
			CloseMapBtn = null;
			BirdViewBtn = null;
			Fade = null;
			
			mData = null;
		}

		public MapPanelData Data => mData;

		/// <summary>
		/// The getter creates data lazily, so reads never return null even after ClearUIComponents.
		/// </summary>
		MapPanelData mData
		{
			get
			{
				return (mPrivateData == null) ? mPrivateData = new MapPanelData() : mPrivateData;
			}
			set
			{
				mUIData = value;
				mPrivateData = value;
			}
		}
		
		MapPanelData mPrivateData = null;
	}


}
