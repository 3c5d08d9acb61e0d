/*
 * Serializable record of the application's product name, company name and version; Initialize
 * copies all three from Unity's Application settings.
 */
using System;
using UnityEngine;

namespace WELLEZA.Runtime.Shared.Data
{
    [Serializable]
    public class ApplicationInfo
    {
        public string productName;
        public string companyName;
        public string version;

        public void Initialize()
        {
            productName = Application.productName;
            companyName = Application.companyName;
            version = Application.version;
        }
    }
}
