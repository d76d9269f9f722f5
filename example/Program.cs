// The start: does the host's part with the stand-ins and no more. As BepInEx it loads the plugin
// from the folder its DLL sits in; as the game it loads scenes, brings up the render pipeline and
// dresses two players, one in the suit Neil; the stand-in of ModelReplacementAPI swaps his body.
using System;
using GameNetcodeStuff;
using ModelReplacement;
using ModelReplacement.AvatarBodyUpdater;
using NeilModel;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    // The game's player rig: the bones the plugin measures, at a player's proportions (a player is
    // about 2.6 units tall, his hips at 1.42 and his shoulders at 2.2).
    public static readonly (string Name, Vector3 Position)[] GameRig =
    {
        ("spine", new Vector3(0f, 1.5f, 0f)),
        ("thigh.L", new Vector3(-0.15f, 1.45f, 0f)),
        ("shin.L", new Vector3(-0.15f, 0.85f, 0f)),
        ("foot.L", new Vector3(-0.15f, 0.25f, 0f)),
        ("arm.L_upper", new Vector3(-0.3f, 2.2f, 0f)),
        ("arm.L_lower", new Vector3(-0.75f, 2.2f, 0f)),
        ("hand.L", new Vector3(-1.2f, 2.2f, 0f)),
    };

    public static void Main()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        SceneManager.LoadScene("InitSceneLaunchOptions");
        Shader.MakeAvailable("HDRP/Lit");
        SceneManager.LoadScene("MainMenu");

        foreach (string suit in new[] { "Neil", "Default" })
        {
            PlayerControllerB player = MakePlayer("Player in " + suit, GameRig);
            ModelReplacementAPI.WearSuit(player, suit);
            var body = player.GetComponent<BodyReplacementBase>();
            body?.LateUpdate();
            Console.WriteLine(player.name + ": " + (body == null
                ? "no replacement"
                : "wears " + body.replacementModel.name + ", scale " + body.replacementModel.transform.localScale.ToString("0.000") +
                  ", hips offset " + body.replacementModel.GetComponent<OffsetBuilder>().rootPositionOffset.ToString("0.000")));
        }
    }

    public static PlayerControllerB MakePlayer(string name, (string Name, Vector3 Position)[] rig)
    {
        var player = new GameObject(name).AddComponent<PlayerControllerB>();
        var model = new GameObject("ScavengerModel");
        model.transform.SetParent(player.transform, false);
        player.thisPlayerModel = model.AddComponent<SkinnedMeshRenderer>();
        var bones = new Transform[rig.Length];
        for (int i = 0; i < rig.Length; i++)
        {
            bones[i] = new GameObject(rig[i].Name).transform;
            bones[i].SetParent(model.transform, false);
            bones[i].position = rig[i].Position;
        }
        player.thisPlayerModel.bones = bones;
        return player;
    }
}
