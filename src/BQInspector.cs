/*
 * Custom inspector for the PelnoVo component that adds controls above its normal fields. Each
 * inspector repaint may start the shared package version check. An update button appears once a
 * completed check has found a newer version. Test exception and error buttons work only in play
 * mode, and the default field drawing follows them.
 */
using WELLEZA.Runtime.Shared;
using WELLEZA.Runtime.Shared.Utils;
using UnityEditor;
using UnityEngine;

namespace WELLEZA.Editor
{
    [CustomEditor(typeof(PelnoVo))]
    public class BQInspector : UnityEditor.Editor
    {
        public override void OnInspectorGUI()
        {
            if (BQPackageVersionChecker.Instance.ShouldCheck())
            {
                BQPackageVersionChecker.Instance.CheckInstalledVersion();
            }

            // Both flags come from the shared singleton, so an update found from the start window
            // also shows here.
            if (BQPackageVersionChecker.Instance.checkCompleted && BQPackageVersionChecker.Instance.isUpdateAvailable)
            {
                GUI.backgroundColor = Color.green;
                if (GUILayout.Button("Plugin Update Available"))
                {
                    OpenPackageManager();
                }

                GUI.backgroundColor = Color.white;
            }

            GUI.backgroundColor = Color.red;
            if (Application.isPlaying)
            {
                if (GUILayout.Button("Send Test Exception"))
                {
                    throw new System.Exception("PelnoVo.GG Test Exception");
                }

                if (GUILayout.Button("Send Test Error Message"))
                {
                    Debug.LogError("PelnoVo.GG Test Error Message");
                }
            }
            else
            {
                // Outside play mode the buttons stay visible but do nothing. GUI.enabled is
                // restored so the default fields below remain editable.
                GUI.enabled = false;
                if (GUILayout.Button("Send Test Exception (Must be in Play Mode)"))
                {
                }

                if (GUILayout.Button("Send Test Error Message (Must be in Play Mode)"))
                {
                }

                GUI.enabled = true;
            }

            GUI.backgroundColor = Color.white;
            // Drawn last, so the component's serialized fields appear under the buttons.
            base.OnInspectorGUI();
        }

        private void OpenPackageManager()
        {
            UnityEditor.PackageManager.UI.Window.Open(BQPackageVersionChecker.packageName);
        }
    }
}
