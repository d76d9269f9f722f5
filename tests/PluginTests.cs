/*
 * Tests of how the plugin loads, builds the Neil model and registers suits, all run inside the
 * shared game session. The constructor resets the settings; then each test reads the session's
 * start state or rebuilds with NeilAssets.Build, either from the plugin folder or, through
 * BuildFrom, from a temporary changed copy of the placeholder art. Results are read back from
 * GameSession.Body, the most recently built body. Because every build replaces that body, any test
 * that inspects Body builds first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ModelReplacement.AvatarBodyUpdater;
using NeilModel;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

[Collection("Game session")]
public class PluginTests
{
    /// <summary>
    /// The settings are static and shared by the whole collection, so without this reset a value
    /// set by an earlier test, such as Backpack off, would change what later builds produce.
    /// </summary>
    public PluginTests() => GameSession.ResetSettings();

    /// <summary>
    /// First throws if the built body has no material with this name, so asking for a part the
    /// settings dropped fails the test.
    /// </summary>
    private static Material Material(string name) => GameSession.Body.sharedMaterials.First(m => m.name == name);

    private static Texture2D Map(string material, string property) => (Texture2D)Material(material).GetTexture(property);

    // Builds the model from a copy of the placeholder art that the test changes first.
    private static void BuildFrom(Action<string> change)
    {
        string copy = Directory.CreateTempSubdirectory().FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "neil")))
        {
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
        }
        change(copy);
        // NeilAssets.Directory is static. It is put back in the finally block, so a build that
        // throws, as in the bad-file test, still leaves later builds reading the plugin folder.
        string pluginFolder = NeilAssets.Directory;
        NeilAssets.Directory = copy;
        try
        {
            NeilAssets.Build();
        }
        finally
        {
            NeilAssets.Directory = pluginFolder;
            Directory.Delete(copy, true);
        }
    }

    [Fact]
    public void Loading_binds_the_settings_file_and_the_plugin_folder()
    {
        // The settings file turned the wire on, so the session's model has all four parts.
        Assert.Equal(4, GameSession.StartBody.sharedMesh.subMeshCount);
        // Loading points the asset folder at the folder holding the plugin assembly.
        Assert.Equal(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), NeilAssets.Directory);
        Assert.True(File.Exists(Path.Combine(NeilAssets.Directory, "moresuits", "Neil.png")));
    }

    [Fact]
    public void Scene_loads_wait_for_the_render_pipeline_then_build_once_and_register_the_suits()
    {
        string log = GameSession.StartLog;
        // Only the first scene comes before Shader.MakeAvailable in the fixture, so this message
        // appears exactly once.
        Assert.Single(Regex.Matches(log, "Render pipeline not ready in scene 'InitSceneLaunchOptions'"));
        // One match across three scene loads shows that the model is built once, not once per
        // scene.
        Assert.Single(Regex.Matches(log, @"Built Neil: 72 vertices, 16 bones, 15 of them driven by the player rig"));
        Assert.Contains("Suit 'Neil' now wears the Neil model.", log);
        Assert.Contains("Suit 'Neil Blue' now wears the Neil model.", log);
        // The blank entry in "Neil, ,Neil Blue" registers no suit.
        Assert.DoesNotContain("Suit ''", log);
        Assert.DoesNotContain("[Error", log);
        // A bone with a driver but no human index is left out of the count.
        Assert.Contains("15 of them driven", GameSession.LogOf(() => BuildFrom(dir =>
        {
            string file = Path.Combine(dir, "neil_model.bin");
            byte[] bin = File.ReadAllBytes(file);
            // The index just past the first "Backpack" in the file. The two bytes there are
            // replaced by 5, 0 and the bytes of "Spine", so the file grows by five bytes.
            int driver = bin.AsSpan().IndexOf("Backpack"u8) + 8;
            File.WriteAllBytes(file, [.. bin[..driver], 5, 0, .. "Spine"u8, .. bin[(driver + 2)..]]);
        })));
        GameObject model = GameSession.FirstWearer.replacementModel;
        var animator = model.GetComponent<Animator>();
        Assert.True(animator.avatar.isValid && animator.avatar.isHuman);
        // The item holder has to hang from the humanoid avatar's right-hand bone.
        Assert.Same(animator.GetBoneTransform(HumanBodyBones.RightHand), model.GetComponent<OffsetBuilder>().itemHolder.transform.parent);
    }

    [Fact]
    public void A_missing_or_bad_model_file_fails_the_build()
    {
        // Three different failures: a missing file, contents of the wrong kind, and a file cut to
        // half its length.
        Assert.Throws<FileNotFoundException>(() => BuildFrom(dir => File.Delete(Path.Combine(dir, "neil_model.bin"))));
        Assert.Throws<InvalidDataException>(() => BuildFrom(dir => File.WriteAllText(Path.Combine(dir, "neil_model.bin"), "glTF model")));
        Assert.Throws<EndOfStreamException>(() => BuildFrom(dir =>
        {
            string file = Path.Combine(dir, "neil_model.bin");
            byte[] model = File.ReadAllBytes(file);
            File.WriteAllBytes(file, model[..(model.Length / 2)]);
        }));
    }

    [Fact]
    public void Look_settings_drop_the_optional_parts_and_take_the_clean_face_where_it_exists()
    {
        Plugin.Backpack.Value = false;
        Plugin.FacePaint.Value = false;
        NeilAssets.Build();
        // With Wire reset to false, turning off Backpack and FacePaint leaves only the body and
        // face parts.
        Assert.Equal(2, GameSession.Body.sharedMesh.subMeshCount);
        Assert.Equal(new[] { "Neil_body", "Neil_face" }, GameSession.Body.sharedMaterials.Select(m => m.name));
        Assert.Equal("neil_face_clean_bc", Map("Neil_face", "_BaseColorMap").name);
        // Without the clean face image, the build falls back to the painted face map.
        BuildFrom(dir => File.Delete(Path.Combine(dir, "neil_face_clean_bc.png")));
        Assert.Equal("neil_face_bc", Map("Neil_face", "_BaseColorMap").name);
    }

    [Fact]
    public void Maps_are_repacked_and_a_base_colour_with_alpha_turns_on_the_cutout()
    {
        // A value of 3 is above the range, and the check below shows it comes out as 1.
        Plugin.MaxSmoothness.Value = 3f;
        NeilAssets.Build();
        // The placeholder's body maps are single-coloured: normal (120, 140, 255), agm (200, 150, 40).
        Assert.Equal(new Color32(255, 140, 255, 120), Map("Neil_body", "_NormalMap").GetPixels32()[0]);
        // Mask from agm (200, 150, 40): blue goes to red, red to green, green to alpha, and blue
        // comes out as 0.
        Assert.Equal(new Color32(40, 200, 0, 150), Map("Neil_body", "_MaskMap").GetPixels32()[0]);
        Assert.Equal(1f, Material("Neil_body").GetFloat("_SmoothnessRemapMax"));
        Assert.Equal(0f, Material("Neil_body").GetFloat("_AlphaCutoffEnable"));
        Assert.Equal((int)RenderQueue.Geometry, Material("Neil_body").renderQueue);
        Material gear = Material("Neil_gear");
        // The gear's base colour has alpha, so the gear gets the cutout, double sides and the
        // AlphaTest queue, while the body stays in Geometry.
        Assert.Equal(1f, gear.GetFloat("_AlphaCutoffEnable"));
        Assert.Equal(1f, gear.GetFloat("_DoubleSidedEnable"));
        Assert.True(gear.IsKeywordEnabled("_ALPHATEST_ON") && gear.IsKeywordEnabled("_DOUBLESIDED_ON"));
        Assert.Equal((int)RenderQueue.AlphaTest, gear.renderQueue);
    }

    [Fact]
    public void Only_textures_with_sides_in_multiples_of_4_are_compressed()
    {
        NeilAssets.Build();
        Assert.Equal(TextureFormat.DXT1, Map("Neil_body", "_BaseColorMap").format);
        Assert.Equal(TextureFormat.DXT5, Map("Neil_gear", "_BaseColorMap").format);
        // odd.png has sides that are not multiples of 4, so the map is left as uncompressed RGB24.
        BuildFrom(dir => File.Copy(Path.Combine(AppContext.BaseDirectory, "odd.png"), Path.Combine(dir, "neil_body_bc.png"), true));
        Assert.Equal(TextureFormat.RGB24, Map("Neil_body", "_BaseColorMap").format);
        Plugin.CompressTextures.Value = false;
        NeilAssets.Build();
        Assert.Equal(TextureFormat.RGBA32, Map("Neil_body", "_NormalMap").format);
    }

    [Fact]
    public void Loading_moves_Neil_png_into_a_moresuits_folder_unless_one_is_there()
    {
        string loose = Path.Combine(AppContext.BaseDirectory, "Neil.png");
        string placed = Path.Combine(AppContext.BaseDirectory, "moresuits", "Neil.png");
        // The image is saved from whichever place holds it, so the finally block can restore
        // moresuits/Neil.png, which the loading test expects.
        byte[] image = File.ReadAllBytes(File.Exists(placed) ? placed : loose);
        try
        {
            File.Delete(placed);
            File.WriteAllBytes(loose, image);
            Assert.Contains("Moved Neil.png into", GameSession.LogOf(GameSession.LoadPlugin));
            Assert.True(File.Exists(placed) && !File.Exists(loose));

            // When moresuits already has the image, a second load leaves the loose copy where it
            // is.
            File.WriteAllBytes(loose, image);
            GameSession.LoadPlugin();
            Assert.True(File.Exists(placed) && File.Exists(loose));

            File.Delete(placed);
            File.Delete(loose);
            Assert.Contains("[Warning: Neil Model] Neil.png (the suit texture for More Suits) is missing", GameSession.LogOf(GameSession.LoadPlugin));
        }
        finally
        {
            File.WriteAllBytes(placed, image);
        }
    }
}
