/*
 * Serializable wrapper around an ApplicationInfo whose fields stay unset until Initialize runs.
 */
using System;

namespace WELLEZA.Runtime.Shared.Data.PostData
{
    [Serializable]
    public class PostEditorInit
    {
        public ApplicationInfo applicationInfo = new ApplicationInfo();
    }
}
