/*
 * Shows the outline model while this component is enabled and hides it when the component is
 * disabled, so turning the component on or off switches the highlight.
 */
#nullable disable
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class ModelOutline : HighLight
    {
        public GameObject model;

        void OnEnable()
        {
            model.SetActive(true);
            return;
        }

        void OnDisable()
        {
            model.SetActive(false);
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
