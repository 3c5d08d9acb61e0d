using UnityEngine;

namespace WELLEZA.Runtime.Shared
{
    public class PelnoVo : MonoBehaviour
    {
        /// <summary>
        /// GitLab project id of the development package registry.
        /// </summary>
        public const string PACKAGE_REG_PROJECTID_DEV = "20000000";

        public static bool ShowDebugSettings = false;

        public string ApiKey;

        public static void EditorDebugLog(string message)
        {
            if (ShowDebugSettings)
            {
                Debug.Log(message);
            }
        }
    }
}
