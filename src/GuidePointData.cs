/*
 * Serializable guide point data: a config holds a version, the scenes and the points, and each
 * point carries text, a move speed and previous and next links.
 */
using System;
using System.Collections.Generic;

namespace BRAMENEX
{
    public class GuidePointConfigData
    {
        public int version = 1;
        public List<ScenesItem> scenes;
        public List<GuidePointData> fields;
    }

    [Serializable]
    public class GuidePointData
    {
        /// <summary>
        /// Each new instance gets a generated id as lowercase hex; deserialized values replace it.
        /// </summary>
        public string id = BRAMENEX.IDGenerate.NextID().ToString("x2");
        public string scene_id;
        public string gptPrefaceInfo;
        public string gptRoleDefinition;
        public string robotDisplayInfo;
        public string name;
        public float moveSpeed = 1.5f;
        public string initialInfo;
        public string nextPoint;
        public string prePoint;
    }
}
