using System;
using System.IO;
using System.Reflection;
using GameNetcodeStuff;
using ModelReplacement;
using NeilModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game session every test runs in, started as example/ starts it: the plugin is loaded with a
// settings file, the first scene comes before the render pipeline, and the first player to wear
// the suit has a rig with other bone names. What the plugin keeps stays for the whole run.
[CollectionDefinition("Game session")]
public class GameSession : ICollectionFixture<GameSession>
{
    public static readonly StringWriter Output = new StringWriter();
    public static string StartLog;
    public static SkinnedMeshRenderer StartBody;
    public static BodyReplacementBase FirstWearer;

    public GameSession()
    {
        Console.SetOut(Output);
        string settings = Path.Combine("BepInEx", "config", "syrelor.neilmodel.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(settings));
        File.WriteAllText(settings, "## Settings file\n[General]\nSuitNames = Neil, ,Neil Blue\n\n[Look]\n# Setting type: Boolean\nWire = true\n");
        LoadPlugin();
        File.Delete(settings);
        SceneManager.LoadScene("InitSceneLaunchOptions");
        Shader.MakeAvailable("HDRP/Lit");
        SceneManager.LoadScene("MainMenu");
        SceneManager.LoadScene("SampleSceneRelay");
        StartBody = Body;
        PlayerControllerB player = Host.MakePlayer("Player", new[] { ("Bip01 Pelvis", Vector3.up) });
        ModelReplacementAPI.WearSuit(player, "Neil");
        FirstWearer = player.GetComponent<BodyReplacementBase>();
        StartLog = Output.ToString();
    }

    // The skinned body of the model built last.
    public static SkinnedMeshRenderer Body =>
        (SkinnedMeshRenderer)typeof(NeilAssets).GetField("body", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    public static void LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    public static string LogOf(Action action)
    {
        int start = Output.GetStringBuilder().Length;
        action();
        return Output.ToString().Substring(start);
    }

    // Puts back the defaults of the settings that tests change.
    public static void ResetSettings()
    {
        Plugin.FitTo.Value = "Arms";
        Plugin.ScaleMultiplier.Value = 1f;
        Plugin.HipsOffset.Value = 0f;
        Plugin.GenerateViewModel.Value = false;
        Plugin.MaxSmoothness.Value = 0.75f;
        Plugin.CompressTextures.Value = true;
        Plugin.Backpack.Value = true;
        Plugin.Wire.Value = false;
        Plugin.FacePaint.Value = true;
    }
}
