// Stand-in for the vendor's cloud, on this machine: its editor API (EditorInit, EditorStatus), its
// website's page that links a project to an account, and the npm package registry the package is
// installed from, in GitLab's npm API shape. Everything is kept in memory while it runs.
// Start: Server ADDRESS PORT [NAME@VERSION ...], the versions in the order they were published.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public class StandInServer
{
    private class Project
    {
        public string Secret;
        public bool Registered;
    }

    private readonly HttpListener listener = new();
    private readonly ConcurrentDictionary<string, Project> projects = new();
    private readonly (string Name, string Version)[] packages;

    public StandInServer(string address, int port, IEnumerable<string> published)
    {
        listener.Prefixes.Add($"http://{address}:{port}/");
        packages = published.Select(package => package.Split('@')).Select(parts => (parts[0], parts[1])).ToArray();
    }

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: Server ADDRESS PORT [NAME@VERSION ...]");
            return;
        }
        new StandInServer(args[0], int.Parse(args[1]), args.Skip(2)).Start();
        Console.WriteLine($"Listening on http://{args[0]}:{args[1]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        _ = Serve();
    }

    public void Stop() => listener.Close();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            int status = 200;
            object answer;
            try
            {
                answer = Answer(context.Request, ref status);
            }
            catch (JsonException e)
            {
                (status, answer) = (400, e.Message);
            }
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");
            byte[] body = Encoding.UTF8.GetBytes(answer as string ?? JsonSerializer.Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = answer is string ? "text/html" : "application/json";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    private object Answer(HttpListenerRequest request, ref int status)
    {
        string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
        bool get = request.HttpMethod == "GET";
        if (!get && path is ["EditorInit"])
        {
            string apiKey = NewKey(), secretKey = NewKey();
            projects[apiKey] = new Project { Secret = secretKey };
            return new { apiKey, secretKey };
        }
        if (!get && path is ["EditorStatus"])
        {
            using var body = JsonDocument.Parse(request.InputStream);
            string apiKey = body.RootElement.TryGetProperty("apiKey", out JsonElement key) ? key.GetString() : null;
            return new { registered = apiKey != null && projects.TryGetValue(apiKey, out Project project) && project.Registered };
        }
        if (get && path is ["register", string registerKey, string secret]
                && projects.TryGetValue(registerKey, out Project registering) && registering.Secret == secret)
        {
            registering.Registered = true;
            return "<html><body>Project " + registerKey + " is now linked to your account.</body></html>";
        }
        if (get && path is [.., "packages", "npm", string name] && packages.Any(package => package.Name == name))
        {
            string[] versions = packages.Where(package => package.Name == name).Select(package => package.Version).ToArray();
            // Each version entry here holds only name and version, with no dist tarball data,
            // unlike a real npm registry's package document.
            return new Dictionary<string, object>
            {
                ["name"] = name,
                ["versions"] = versions.ToDictionary(version => version, version => new { name, version }),
                ["dist-tags"] = new { latest = versions[^1] }
            };
        }
        status = 404;
        return "<html><body>Not found</body></html>";
    }

    private static string NewKey() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
}
