/*
 * Serializable pair of key strings, apiKey and secretKey, with no behavior.
 */
using System;

namespace WELLEZA.Runtime.Shared.Data.GetData
{
    [Serializable]
    public class GetEditorInitData
    {
        public string apiKey;
        public string secretKey;
    }
}
