/*
 * Marks a GameObject as a ray target; RayCast only fires rayCastEvent, to which CollectObject adds
 * its OnCollect handler.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using QFramework;
using UnityEngine.Events;
using Newtonsoft.Json;

namespace BRAMENEX
{
    /// <summary>
    /// 可 射线检测 对象
    /// </summary>
    public class RayCastObj : CRealComponentBase, IRayCastObj
    {
        public override string prettyName => "Ray Cast Obj";
        public override string tooltip => "For detecting interactive objects.";
        public override string documentationURL => "https://docs.example/ray-cast-obj";


        protected virtual void Start()
        {
        }

        public virtual void RayCast()
        {
            rayCastEvent?.Invoke();
        }
        /// <summary>
        /// Created in the field initializer, so listeners can be added right after AddComponent
        /// without a null check.
        /// </summary>
        public UnityEvent rayCastEvent = new UnityEvent();
    }
}
