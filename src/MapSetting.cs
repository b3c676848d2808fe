/*
 * Per-scene map options kept in an asset; each SceneMapSetting names a scene and picks the mini
 * map, bird view, map type and move effect for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace BRAMENEX
{
    [CreateAssetMenu(fileName = "MapSetting", menuName = "Config/MapSetting", order = 2)]
    public class MapSetting : ScriptableObject
    {
        [SerializeField]
        public List<SceneMapSetting> sceneMapSettings;
        /// <summary>
        /// Reference text for the mapType and moveEffType values, hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public string tips = "maptype: {0:关闭 1：默认模式 2：文字提示模式 3：定制地图文字提示模式(未实现，占坑)} MoveEffType：{0：瞬移 1：寻路(未实现，占坑)}";
    }
    [Serializable]
    public class SceneMapSetting
    {
        public string sceneName;
        public MiniMapType miniMap;
        public BirdViewType birdViewMap;
        public MapType mapType;
        public MoveEffType moveEffType;
        /// <summary>
        /// The mini map camera height defaults to 10.
        /// </summary>
        public float miniMapCameraHeight = 10;
    }
}
