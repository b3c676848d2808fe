/*
 * Defines the abstract local player the rest of the client talks to: a static Instance slot plus
 * its Transform, teleport, input locking, move-to and pre-navigation hooks. Subclasses supply all
 * behavior, and the base only stores the transform given to its constructor.
 */
using UnityEngine;
using System;
using QFramework;
using Cysharp.Threading.Tasks;

namespace BRAMENEX
{
    public abstract class LocalPlayer
    {
        /// <summary>
        /// Must be assigned by whoever creates the player; CollectObject reads Instance.Transform
        /// every frame while a panel is open.
        /// </summary>
        public static LocalPlayer Instance;
        /// <summary>
        /// The protected setter lets only subclasses change the transform after construction.
        /// </summary>
        public Transform Transform { get; protected set; }
        public LocalPlayer(Transform trans)
        {
            Transform = trans;
        }

        /// <summary>
        /// 瞬移到某个地点
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        public abstract void Teleport(Vector3 pos, Quaternion rot);

        /// <summary>
        /// 锁定输入
        /// </summary>
        public abstract void LockInput();

        /// <summary>
        /// 解锁输入
        /// </summary>
        public abstract void UnlockInput();

        /// <summary>
        /// AI移动到某个地点
        /// </summary>
        /// <param name="pos"></param>
        /// <returns>如果导航到NavMesh.SamplePosition附近，该值为true，否则为false</returns>
        public abstract UniTask<bool> MoveTo(Vector3 pos);

        /// <summary>
        /// AI移动到某个地点
        /// </summary>
        /// <param name="target"></param>
        /// <returns>如果导航到NavMesh.SamplePosition附近，该值为true，否则为false</returns>
        public abstract UniTask<bool> MoveTo(Transform target);

        /// <summary>
        /// 提前注册导航前置函数，此函数返回前将屏蔽EnableGuide
        /// </summary>
        /// <param name="func"></param>
        public abstract void RegisterPreNavFunc(Func<UniTask> func);

        /// <summary>
        /// 注销导航前置函数
        /// </summary>
        /// <param name="func"></param>
        public abstract void UnRegisterPreNavFunc(Func<UniTask> func);
    }
}
