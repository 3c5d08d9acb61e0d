/*
 * Checks what the inspector draws for the selected object. The PelnoVo component's two test
 * buttons stay disabled outside play mode and do nothing when clicked. In play mode they lose
 * their suffix and write an exception and an error to the output. A Spawner shows a ShowIf field
 * only while the field it names is a bool that is true.
 */
using UnityEditor;
using UnityEngine;
using UnityStandIn;
using WELLEZA.Runtime.Shared;
using WELLEZA.Runtime.Shared.Utils;
using Xunit;

public class Spawner : MonoBehaviour
{
    public bool useWaves;
    [ShowIf("useWaves")] public int waveCount = 5;
    /// <summary>
    /// This one names a field that does not exist, and the next names a string. The final assertion
    /// on "hiddenBy" checks that neither is ever drawn.
    /// </summary>
    [ShowIf("missingField")] public int hiddenByMissing = 1;
    [ShowIf("label")] public int hiddenByString = 2;
    public string label = "spawner";
}

public class InspectorTests : EditorTest
{
    [Fact]
    public void TestButtonsOfThePelnoVoInspectorWorkOnlyInPlayMode()
    {
        StartEditor();
        var pelnoVo = new GameObject("PelnoVo").AddComponent<PelnoVo>();
        pelnoVo.ApiKey = "key";
        Selection.activeGameObject = pelnoVo.gameObject;

        // The click on the disabled button must have no effect: the check on the next lines finds
        // no exception or error line in the output.
        Host.Click("Send Test Exception (Must be in Play Mode)");
        string screen = Host.Frame();
        Assert.Contains("[Send Test Exception (Must be in Play Mode)] (disabled)\n[Send Test Error Message (Must be in Play Mode)] (disabled)\nApiKey: key\n", screen);
        Assert.DoesNotContain(Host.Output, line => line.StartsWith("[Exception]") || line.StartsWith("[Error]"));

        Host.Play();
        // In play mode the labels drop "(Must be in Play Mode)", so the clicks use the shorter
        // names.
        Host.Click("Send Test Exception");
        Host.Frame();
        Host.Click("Send Test Error Message");
        screen = Host.Frame();
        Assert.Contains("[Send Test Exception]\n[Send Test Error Message]\nApiKey: key\n", screen);
        Assert.Contains("[Exception] Exception: PelnoVo.GG Test Exception", Host.Output);
        Assert.Contains("[Error] PelnoVo.GG Test Error Message", Host.Output);
    }

    [Fact]
    public void ShowIfFieldShowsOnlyWhileItsBoolFieldIsTrue()
    {
        StartEditor();
        Selection.activeGameObject = new GameObject("Spawner").AddComponent<Spawner>().gameObject;

        string screen = Host.Frame();
        Assert.Contains("[ ] useWaves\nlabel: spawner\n", screen);

        // Clicking the toggle's label flips useWaves. The next frame then draws waveCount between
        // useWaves and label, in the order the fields are declared.
        Host.Click("useWaves");
        screen = Host.Frame();
        Assert.Contains("[x] useWaves\nwaveCount: 5\nlabel: spawner\n", screen);
        Assert.DoesNotContain("hiddenBy", screen);
    }
}
