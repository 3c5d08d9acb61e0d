using UnityEditor;
using UnityEngine;
using UnityStandIn;
using WELLEZA.Editor;
using WELLEZA.Runtime.Shared;
using Xunit;

public class VersionCheckTests : EditorTest
{
    private const string Registry = "/api/v4/projects/{0}/packages/npm";

    // The checker is one per editor session; a check also runs as the start window first draws.
    private static string CheckVersion()
    {
        BQPackageVersionChecker checker = BQPackageVersionChecker.Instance;
        // Waiting before the call keeps it from overlapping a check already running, so the screen
        // returned shows this call's result.
        Host.Wait(10, _ => !checker.checkInProgress);
        checker.CheckInstalledVersion();
        string screen = Host.Wait(10, _ => !checker.checkInProgress);
        Assert.False(checker.checkInProgress);
        return screen;
    }

    [Fact]
    public void UpdateIsAvailableOnlyWhenTheRegistryHasANewerVersion()
    {
        string registry = StartServer("gg.pelnovo.clientlib@1.0.0") + string.Format(Registry, "10000000");
        StartEditor(registry);
        Host.Menu("Window/PelnoVo.GG");
        string screen = CheckVersion();
        Assert.Contains("Installed Version: 1.0.0\nLatest Version: 1.0.0\nYour plugin is up to date.\n", screen);
        // A pre-release is compared by its numbers.
        WriteManifest(registry, "1.1.0-preview.1");
        screen = CheckVersion();
        // 1.1.0 is above the registry's 1.0.0, so no update is offered even though the installed
        // version has a pre-release tag.
        Assert.Contains("Installed Version: 1.1.0-preview.1\nLatest Version: 1.0.0\nYour plugin is up to date.\n", screen);

        // The new registry serves 1.0.0 and 1.1.0 while the manifest still installs 1.0.0. The
        // latest, 1.1.0, is higher, so the update button appears.
        WriteManifest(StartServer("gg.pelnovo.clientlib@1.0.0", "gg.pelnovo.clientlib@1.1.0") + string.Format(Registry, "10000000"));
        screen = CheckVersion();
        Assert.Contains("Latest Version: 1.1.0\n[Plugin Update Available]\n", screen);
        Host.Click("Plugin Update Available");
        Host.Frame();
        Assert.Contains("[Package Manager] opened at gg.pelnovo.clientlib", Host.Output);

        // A package from a folder has no registry: its version is checked against the last one.
        File.WriteAllText(Path.Combine(ProjectPath, "package.json"), "{\"version\":\"1.0.1\"}");
        // "file:.." leads from the Packages folder to the project folder, whose package.json gives
        // 1.0.1. That is below the 1.1.0 kept from the previous check.
        WriteManifest(null, "file:..");
        Assert.Contains("Installed Version: 1.0.1\nLatest Version: 1.1.0\n[Plugin Update Available]\n", CheckVersion());

        var pelnoVo = new GameObject("PelnoVo").AddComponent<PelnoVo>();
        Selection.activeGameObject = pelnoVo.gameObject;
        Assert.Contains("-- PelnoVo --\n[Plugin Update Available]\n", Host.Frame());
    }

    [Fact]
    public void DevRegistryTurnsTheDebugSettingsOn()
    {
        StartEditor(StartServer("gg.pelnovo.clientlib@1.0.0") + string.Format(Registry, PelnoVo.PACKAGE_REG_PROJECTID_DEV));
        // Resetting the flag first makes the assertion prove that the check itself turned it on.
        PelnoVo.ShowDebugSettings = false;
        CheckVersion();
        Assert.True(PelnoVo.ShowDebugSettings);
        Assert.Contains("[Log] Latest version: 1.0.0", Host.Output);
    }

    [Fact]
    public void FailedCheckIsRetriedLaterNotOnEveryFrame()
    {
        // The server is started with no packages, so the registry has no clientlib version and the
        // check cannot complete.
        StartEditor(StartServer() + string.Format(Registry, "10000000"));
        CheckVersion();
        Assert.False(BQPackageVersionChecker.Instance.checkCompleted);
        // Because ShouldCheck stays false after the failure, opening the window starts no new
        // check. The window then shows the in-progress text.
        Assert.False(BQPackageVersionChecker.Instance.ShouldCheck());
        Host.Menu("Window/PelnoVo.GG");
        Assert.Contains("Version check in progress...", Host.Frame());
    }
}
