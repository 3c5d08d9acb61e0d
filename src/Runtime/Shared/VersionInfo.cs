namespace WELLEZA.Runtime.Shared
{
    public static class VersionInfo
    {
        // Must match the version in package.json.
        public const string VersionString = "1.0.0";
        // major * 10000 + minor * 100 + patch
        public const int VersionInt = 10000;
    }
}
