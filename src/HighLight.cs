using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// 材质组件接口，高亮动效Base
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("")]
    public class HighLight : MonoBehaviour
    {
    }
}
