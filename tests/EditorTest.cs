using System.Net;
using System.Net.Sockets;
using UnityStandIn;
using WELLEZA.Editor;

// The editor's state is global: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Opens the stand-in editor on a new project, with stand-in servers on free loopback ports.</summary>
public abstract class EditorTest : IDisposable
{
    protected const string EulaToggle = "I agree to the PelnoVo End User License Agreement and Privacy Policy";
    private readonly List<StandInServer> servers = new();
    protected string ServerUrl;
    protected string ProjectPath;

    protected string StartServer(params string[] packages)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new StandInServer("127.0.0.1", port, packages);
        server.Start();
        servers.Add(server);
        return "http://127.0.0.1:" + port;
    }

    /// <summary>The PelnoVo API is a new stand-in server; the manifest, if any, names registryUrl.</summary>
    protected void StartEditor(string registryUrl = null)
    {
        ProjectPath = Directory.CreateTempSubdirectory("project").FullName;
        if (registryUrl != null) WriteManifest(registryUrl);
        ServerUrl = StartServer();
        Environment.SetEnvironmentVariable("PELNOVO_SERVER_URL", ServerUrl);
        Host.Start(ProjectPath, typeof(BQStartWindow).Assembly);
    }

    /// <summary>The package comes from source: a version from registryUrl, or "file:" and a folder.</summary>
    protected void WriteManifest(string registryUrl, string source = "1.0.0")
    {
        Directory.CreateDirectory(Path.Combine(ProjectPath, "Packages"));
        File.WriteAllText(Path.Combine(ProjectPath, "Packages", "manifest.json"),
            $"{{\"scopedRegistries\":[{{\"url\":\"{registryUrl}\",\"scopes\":[\"gg.pelnovo\"]}}],\"dependencies\":{{\"gg.pelnovo.clientlib\":\"{source}\"}}}}");
    }

    public void Dispose() => servers.ForEach(server => server.Stop());
}
