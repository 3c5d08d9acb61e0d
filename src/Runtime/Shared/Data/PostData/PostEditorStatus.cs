/*
 * Serializable payload pairing an apiKey with the client library version, as number and string.
 */
using System;

namespace WELLEZA.Runtime.Shared.Data.PostData
{
    [Serializable]
    public class PostEditorStatus
    {
        public string apiKey;
        public int clientLibraryVersion;
        public string clientLibraryVersionString;
    }
}
