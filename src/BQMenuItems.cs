/*
 * Adds a Window menu command that opens the start window even when setup is already done.
 */
using WELLEZA.Runtime.Shared;
using UnityEditor;

namespace WELLEZA.Editor
{
    public class BQMenuItems
    {
        [MenuItem("Window/PelnoVo.GG")]
        static void ShowStartWindow()
        {
            BQStartWindow.ShowWindow();
        }
    }
}
