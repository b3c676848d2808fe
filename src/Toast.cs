/*
 * Shows a short message panel that displays ToastData.msg and closes itself three seconds after
 * initialization. The data accessor creates an empty ToastData on demand, so reading the message
 * never hits a null container.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using QFramework;
namespace BRAMENEX
{
    // Generate Id:074a930f-1200-4bb2-aa5e-bcc56e7eb3e7
    public class ToastData : UIPanelData
    {
        /// <summary>
        /// Text shown as soon as the panel initializes.
        /// </summary>
        public string msg;
    }
}
namespace BRAMENEX
{
	// Generate Id:074a930f-1200-4bb2-aa5e-bcc56e7eb3e7
	[AddComponentMenu("")]
	public class Toast : UIPanel
	{
		public const string Name = "Toast";
		
		[SerializeField]
		public Text Text;
		
		
		protected override void OnInit(IUIData uiData = null)
		{
			// Any uiData that is not ToastData becomes an empty ToastData, so the label shows its
			// msg, which is null.
			mData = uiData as ToastData ?? new ToastData();
			Text.text = mData.msg;
			// Invoke finds CloseSelf by name on this component and calls it once after 3 seconds.
			Invoke("CloseSelf", 3f);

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
            
        }

        protected override void ClearUIComponents()
        {
            Text = null;
            
            // Going through the setter clears mUIData too; a later read creates a new empty
            // ToastData.
            mData = null;
        }

        public ToastData Data => mData;

        /// <summary>
        /// The getter fills mPrivateData on first read, so it never returns null.
        /// </summary>
        private ToastData mData
        {
            get
            {
                return (mPrivateData == null) ? mPrivateData = new ToastData() : mPrivateData;
            }
            set
            {
                mUIData = value;
                mPrivateData = value;
            }
        }

        private ToastData mPrivateData = null;
    }
}
