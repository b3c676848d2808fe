/*
 * An editor-placed media point that, at runtime, attaches the network media component matching
 * Data.mediaType and hands it the configured MaterialItem. Reset and OnDuplicate each give Data a
 * fresh id so separate points do not share one. Reset also prefers the _BaseMap texture slot when
 * the renderer's material has it. For image and video types the chosen texture property names are
 * forwarded to the NetVideo-derived component, which NetImage also is.
 */
using UnityEngine;

namespace BRAMENEX
{
    public class CRMediaPoint : CRealComponentBase
    {
        public bool RepeatId = false;
        public MaterialItem Data = new MaterialItem();

        [MaterialTextureName] public string[] materialProperties;

        public override string prettyName
        {
            get => "Media Point";
        }

        public override string tooltip =>
            "Set the media positions and publish the space. Players can trigger interactive effects " +
            " in space. And you can edit the media content through CReal Portal.";

        public override string documentationURL =>
            "https://docs.example/media-point";

        /// <summary>
        /// Runs when the component is added or reset in the editor; the id is formatted as
        /// lower-case hex of at least two digits, so 10 becomes "0a".
        /// </summary>
        protected void Reset()
        {
            Data.id = IDGenerate.NextID().ToString("x2");
            Renderer r = GetComponent<Renderer>();
            if (r != null)
            {
                if (r.sharedMaterial != null)
                {
                    Material m = r.sharedMaterial;
                    string[] mat = m.GetTexturePropertyNames();
                    // Only a material exposing _BaseMap switches the slot; otherwise
                    // materialProperties is left as it was.
                    int ix = System.Array.IndexOf(mat, "_BaseMap");
                    if (ix >= 0)
                    {
                        materialProperties = new[] {"_BaseMap"};
                    }
                }
            }
        }

        void Start()
        {
            NetDataBase net = null;


            // An unrecognised or null mediaType matches none of these branches, so net stays null
            // and nothing is attached.
            if (Data.mediaType == "image") net = gameObject.AddComponent<NetImage>();
            else if (Data.mediaType == "video") net = gameObject.AddComponent<NetVideo>();
            else if (Data.mediaType == "text") net = gameObject.AddComponent<NetText>();
            else if (Data.mediaType == "rich_text") net = gameObject.AddComponent<NetRichText>();
            else if (Data.mediaType == "images") net = gameObject.AddComponent<NetImages>();
            else if (Data.mediaType == "audio") net = gameObject.AddComponent<NetAudio>();

            if (net != null) net.data = Data;

            // NetImage derives from NetVideo, so this cast also holds for the image branch.
            if (Data.mediaType == "video" || Data.mediaType == "image")
            {
                (net as NetVideo).materialPropertys = materialProperties;
            }
        }

        [OnDuplicateEvent]
        public void OnDuplicate()
        {
            Data.id = IDGenerate.NextID().ToString("x2");
        }
    }
}
