/*
 * Stores the DanMu command list as a ScriptableObject that serializes to JSON. Only data is
 * written, and each item's comma-separated keywords are split when first requested.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BRAMENEX
{
    [CreateAssetMenu(fileName = "DanMuCommand", menuName = "Config/DanMuCommand", order = 3)]
    [JsonObject(MemberSerialization.OptIn)]
    public class DanMuCommandSetting : ScriptableObject
    {
        /// <summary>
        /// OptIn mode serializes only members marked JsonProperty, which here is just data.
        /// </summary>
        [JsonProperty] public List<DanMuCommandItem> data;
    }

    [Serializable]
    public class DanMuCommandItem
    {
        public string type;
        public string name;
        public string keywords;
        public string tips;

        [JsonIgnore] private string[] keywordList;

        [JsonIgnore]
        public string[] KeywordList
        {
            get
            {
                // Split once and cached, so later changes to keywords do not reach KeywordList.
                if (keywordList == null)
                {
                    if (string.IsNullOrEmpty(keywords))
                    {
                        keywordList = new string[0];
                    }
                    else
                    {
                        // Nothing is trimmed; "a, b" gives "a" and " b".
                        keywordList = keywords.Split(',');
                    }
                }

                return keywordList;
            }
        }
    }
}
