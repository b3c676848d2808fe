/*
 * Writes the command setting as indented JSON to DanMuCommandSetting.json in the folder above
 * Application.dataPath, and logs the same text.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace BRAMENEX
{
    public static class DanMuCommandSettingExtends
    {
        public static void Export(this DanMuCommandSetting self)
        {
            var value = JsonConvert.SerializeObject(self, Formatting.Indented);
            Debug.Log(value);
            File.WriteAllText(Application.dataPath + "/../DanMuCommandSetting.json", value);
        }
    }
}
