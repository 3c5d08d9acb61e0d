/*
 * Serializable holder of a single registered flag, with no behavior.
 */
using System;

namespace WELLEZA.Runtime.Shared.Data.GetData
{
    [Serializable]
    public class GetEditorStatusData
    {
        public bool registered;
    }
}
