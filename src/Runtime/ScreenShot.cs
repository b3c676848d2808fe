using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// Takes a screenshot and uploads it to the server; gives its url.
    /// </summary>
    [AddComponentMenu("")]
    public class ScreenShot : AbstractScreenShot
    {
        void Awake()
        {
            Instance = this;
        }

        public override async Task<string> ShotAndUploadAsync()
        {
            var png = ScreenCapture.CaptureScreenshotAsTexture().EncodeToPNG();
            var body = JsonConvert.SerializeObject(new { image = Convert.ToBase64String(png) });
            var answer = await HttpHelper.Post<JsonData<string>>(API.BASE_URL + "upload", body, null, null);
            return answer?.data;
        }
    }

    /// <summary>
    /// On the main camera: a click not over UI calls RayCast() on every IRayCastObj of the object
    /// hit, and SightEvents hear when the screen's centre starts and stops looking at them.
    /// </summary>
    [AddComponentMenu("")]
    public class RayCaster : MonoBehaviour
    {
        SightEvent sight;

        void Update()
        {
            var camera = Camera.main;
            if (camera == null) return;
            if (Input.GetMouseButtonDown(0) && !Tools.IsPointerOverUIObject() &&
                Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            {
                foreach (var target in hit.transform.GetComponents<IRayCastObj>()) target.RayCast();
            }

            SightEvent seen = null;
            if (Physics.Raycast(camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out RaycastHit centre))
                seen = centre.transform.GetComponent<SightEvent>();
            if (seen == sight) return;
            if (sight != null) sight.OnLost();
            sight = seen;
            if (seen != null) seen.OnDetected();
        }
    }
}
