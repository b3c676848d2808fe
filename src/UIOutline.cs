/*
 * Enabling this component shows the outline image's GameObject and disabling it hides that
 * GameObject.
 */
#nullable disable
using UnityEngine;
using UnityEngine.UI;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class UIOutline : HighLight
    {
        public Image image;

        // Start is called before the first frame update
        void Start()
        {
        }

        private void OnEnable()
        {
            image.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            image.gameObject.SetActive(false);
        }
    }
}
