/*
 * Mode switches for per-scene map features; MapPanel compares
 * ClientManager.Instance.SceneMapSetting fields against the minimap, bird-view and map-type
 * values.
 */
namespace BRAMENEX
{
    public enum MiniMapType
    {
        关闭,
        打开
    }

    public enum BirdViewType
    {
        关闭,
        默认模式
    }

    public enum MapType
    {
        关闭,
        默认模式,
        文字提示模式,
        定制地图文字提示模式
    }

    public enum MoveEffType
    {
        瞬移,
        寻路
    }
}
