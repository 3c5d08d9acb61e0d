// Stand-in for Unity: the Package Manager. The list is read from the project's Packages/manifest.json;
// a package comes from the scoped registry whose scope prefixes its name, else Unity's registry; a
// "file:" dependency is a local package: no registry, its version from the folder's package.json.
using Newtonsoft.Json.Linq;
using UnityEditor.PackageManager.Requests;
using UnityStandIn;

namespace UnityEditor.PackageManager
{
    public enum StatusCode { Success, Failure }

    public class RegistryInfo
    {
        public string url { get; internal set; }
    }

    public class PackageInfo
    {
        public string name { get; internal set; }
        public string version { get; internal set; }
        public RegistryInfo registry { get; internal set; }
    }

    public static class Client
    {
        public static ListRequest List()
        {
            // The request is already complete on return in this stub; Unity's Client.List finishes
            // later, so callers poll IsCompleted across editor updates.
            var request = new ListRequest { IsCompleted = true, Status = StatusCode.Failure };
            try
            {
                JObject manifest = JObject.Parse(File.ReadAllText(Path.Combine(Host.ProjectPath, "Packages", "manifest.json")));
                var registries = manifest["scopedRegistries"]?.Children() ?? Enumerable.Empty<JToken>();
                request.Result = manifest["dependencies"].Children<JProperty>().Select(dependency => ((string)dependency.Value).StartsWith("file:")
                    ? new PackageInfo { name = dependency.Name, version = (string)JObject.Parse(File.ReadAllText(
                        Path.Combine(Host.ProjectPath, "Packages", ((string)dependency.Value)[5..], "package.json")))["version"] }
                    : new PackageInfo
                {
                    name = dependency.Name,
                    version = (string)dependency.Value,
                    registry = new RegistryInfo
                    {
                        url = registries.Where(registry => registry["scopes"].Any(scope => dependency.Name.StartsWith((string)scope)))
                            .Select(registry => (string)registry["url"]).FirstOrDefault() ?? "https://packages.unity.com"
                    }
                }).ToArray();
                request.Status = StatusCode.Success;
            }
            catch (Exception e)
            {
                Host.Print("[Package Manager] cannot read the manifest: " + e.Message);
            }
            return request;
        }
    }
}

namespace UnityEditor.PackageManager.Requests
{
    public class ListRequest
    {
        public bool IsCompleted { get; internal set; }
        public StatusCode Status { get; internal set; }
        public PackageInfo[] Result { get; internal set; }
    }
}

namespace UnityEditor.PackageManager.UI
{
    public static class Window
    {
        /// <summary>
        /// Only prints a console line in this stub; Unity opens the Package Manager window with
        /// that package selected.
        /// </summary>
        public static void Open(string packageName) => Host.Print("[Package Manager] opened at " + packageName);
    }
}
