/*
 * Builds request URLs for the server's endpoints: GetUrl joins a base URL and an endpoint name
 * with a slash, so GetUrl(EditorStatus) yields the base followed by "/EditorStatus".
 */
using System;

namespace WELLEZA.Runtime.Shared
{
    public static class ServerAPI
    {
        public const string EditorInit = "EditorInit";
        public const string EditorStatus = "EditorStatus";

        private const string BaseUrl = "https://api.vendor.example";

        /// <summary>
        /// The environment variable PELNOVO_SERVER_URL, when set, replaces the base URL.
        /// </summary>
        public static string GetUrl(string endpoint)
        {
            string baseUrl = Environment.GetEnvironmentVariable("PELNOVO_SERVER_URL");
            // A variable set to an empty string counts as unset, so the built-in base URL is used.
            return (string.IsNullOrEmpty(baseUrl) ? BaseUrl : baseUrl) + "/" + endpoint;
        }
    }
}
