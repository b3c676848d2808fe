/*
 * Holds a model's interaction entries, each a key, a time and an event, which CollectObject passes
 * to its product panel. CalcPos logs the object's screen position from the editor context menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BRAMENEX
{
    [Serializable]
    public class ProductInteraction
    {
        public UnityEvent interactiveEvent;
        public string key;
        public float time;
    }

    [AddComponentMenu("")]
    public class Products : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty list, so a model with a Products component always passes a list
        /// rather than null.
        /// </summary>
        public List<ProductInteraction> interactions = new List<ProductInteraction>();
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        [ContextMenu("屏幕坐标")]
        public void CalcPos()
        {
            Vector3 v = Camera.main.WorldToScreenPoint(transform.position);
            Debug.Log(v);
        }
    }
}
