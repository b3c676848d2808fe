/*
 * Single-player LocalPlayer that moves its transform directly: teleport and both MoveTo overloads
 * set the position at once with no pathfinding, and the input lock and pre-navigation hooks do
 * nothing.
 */
using UnityEngine;
using System;
using QFramework;
using Cysharp.Threading.Tasks;

namespace BRAMENEX
{
    public class SingleLocalPlayer : LocalPlayer
    {
        public SingleLocalPlayer(Transform trans) : base(trans)
        {
            // Announces the new player's transform in a LocalPlayerJoin message as soon as the
            // player is built.
            MessageCenter.SendNotice("LocalPlayerJoin", trans);
        }

        /// <summary>
        /// 瞬移到某个地点
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        public override void Teleport(Vector3 pos, Quaternion rot)
        {
            Transform.SetPositionAndRotation(pos, rot);
        }

        /// <summary>
        /// 锁定输入
        /// </summary>
        public override void LockInput()
        {
        }

        /// <summary>
        /// 解锁输入
        /// </summary>
        public override void UnlockInput()
        {
        }

        /// <summary>
        /// AI移动到某个地点
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public override async UniTask<bool> MoveTo(Vector3 pos)
        {
            // Jumps straight to the point and always returns false, because no navigation takes
            // place.
            Transform.position = pos;
            return false;
        }

        public override async UniTask<bool> MoveTo(Transform target)
        {
            // Copies only the target's position and leaves the player's rotation unchanged.
            Transform.position = target.position;
            return false;
        }

        public override void RegisterPreNavFunc(Func<UniTask> func)
        {
        }

        public override void UnRegisterPreNavFunc(Func<UniTask> func)
        {
        }
    }
}
