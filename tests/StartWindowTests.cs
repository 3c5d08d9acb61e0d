using System.Net.Http.Json;
using UnityEditor;
using UnityEngine;
using UnityStandIn;
using WELLEZA.Runtime.Shared;
using Xunit;

public class StartWindowTests : EditorTest
{
    /// <summary>
    /// The start window shows this text while the scene holds no PelnoVo object.
    /// </summary>
    private const string Empty = "No PelnoVo GameObject is detected";

    [Fact]
    public void StartWindowOpensOnLoadOnlyWhenTheSceneIsNotSetUpAndNotInPlayMode()
    {
        StartEditor();
        Assert.Contains(Empty, Host.Frame());

        Host.Close();
        // With the window closed, entering play mode must not reopen it. The second StartEditor
        // then begins a fresh project where a keyed PelnoVo exists before the first frame, so
        // again no window opens.
        Host.Play();
        Assert.DoesNotContain("== Window", Host.Frame());

        StartEditor();
        new GameObject("PelnoVo").AddComponent<PelnoVo>().ApiKey = "key";
        Assert.DoesNotContain("== Window", Host.Frame());
    }

    [Fact]
    public void MenuItemOpensTheStartWindowAlsoWhenSetUp()
    {
        StartEditor();
        new GameObject("PelnoVo").AddComponent<PelnoVo>().ApiKey = "key";
        Assert.True(Host.Menu("Window/PelnoVo.GG"));
        Assert.Contains("== Window: PelnoVo ==\nPelnoVo!\nThe library is setup", Host.Frame());
    }

    [Fact]
    public void SetupPutsTheServersKeyOnANewPelnoVoAtTheTopOfTheScene()
    {
        StartEditor();
        new GameObject("Player");
        // The Setup button is drawn only after the EULA toggle is ticked.
        Assert.DoesNotContain("[Setup]", Host.Frame());
        Host.Click(EulaToggle);
        Host.Frame();
        Host.Click("Setup");
        Host.Wait(10, screen => screen.Contains("The library is setup"));

        var pelnoVo = UnityEngine.Object.FindObjectOfType<PelnoVo>();
        // Take(1) checks that the new object is first in the scene. A count of 2 shows that Player
        // was kept and exactly one object was added.
        Assert.Equal(new[] { pelnoVo.gameObject }, Host.Scene.Take(1));
        Assert.Equal(2, Host.Scene.Count);
        Assert.Same(pelnoVo.gameObject, Selection.activeGameObject);
        Assert.True(Host.SceneDirty);
        // The server registers the project only for its own key and secret.
        string secret = EditorPrefs.GetString("ECL_SETUP_SECRET", "");
        var registered = new HttpClient().GetAsync(ServerUrl + "/register/" + pelnoVo.ApiKey + "/" + secret).Result;
        Assert.True(registered.IsSuccessStatusCode);
    }

    [Fact]
    public void SetupWithTheServerDownLogsTheErrorAndLeavesTheSceneAsItWas()
    {
        StartEditor();
        new GameObject("Player");
        Dispose();
        Host.Frame();
        Host.Click(EulaToggle);
        Host.Frame();
        Host.Click("Setup");
        // Wait hands back the screen from the frame on which the error line appeared. That screen
        // must still show the empty-scene text.
        string screen = Host.Wait(10, _ => Host.Output.Any(line => line.StartsWith("[Error] Error:")));

        Assert.Contains(Host.Output, line => line.StartsWith("[Error] Error:"));
        Assert.Equal("Player", Assert.Single(Host.Scene).name);
        Assert.False(Host.SceneDirty);
        Assert.Contains(Empty, screen);
    }

    [Fact]
    public void AccountStatusShowsPartialSetupUntilTheProjectIsRegistered()
    {
        StartEditor();
        // Set up on another machine: the key is in the scene, the secret is not in this machine's prefs.
        var client = new HttpClient();
        // The key pair comes straight from the server. It is not yet registered, and the secret
        // never enters EditorPrefs.
        var keys = client.PostAsync(ServerUrl + "/EditorInit", null).Result.Content.ReadFromJsonAsync<Dictionary<string, string>>().Result;
        new GameObject("PelnoVo").AddComponent<PelnoVo>().ApiKey = keys["apiKey"];
        Host.Menu("Window/PelnoVo.GG");
        string screen = Host.Wait(10, text => text.Contains("Partial Setup Detected"));
        Assert.Contains("Partial Setup Detected", screen);

        // This registers the pair directly on the server. Reopening the window makes it ask
        // EditorStatus again. The output is cleared first so that the wait matches only the new
        // response.
        Assert.True(client.GetAsync(ServerUrl + "/register/" + keys["apiKey"] + "/" + keys["secretKey"]).Result.IsSuccessStatusCode);
        Host.Close();
        Host.Output.Clear();
        Host.Menu("Window/PelnoVo.GG");
        Host.Wait(10, _ => Host.Output.Contains("[Log] Response from ServerAPI.EditorStatus: {\"registered\":true}"));
        screen = Host.Frame();
        Assert.Contains("The library is setup", screen);
        Assert.DoesNotContain("Partial Setup", screen);
    }
}
