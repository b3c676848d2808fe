/*
 * Image media point that reuses NetVideo's whitelist, player and texture handling unchanged.
 */
using Cysharp.Threading.Tasks;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    [RequireComponent(typeof(UnityEngine.UI.Image))]
    public class NetImage : NetVideo
    {
    }
}
