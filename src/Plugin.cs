/*
 * Builds a replacement player body for ModelReplacementAPI from a custom binary model file and
 * registers it for the configured suit names. Awake binds the settings, moves the More Suits
 * texture into place and subscribes to scene loads. The first scene that finds the HDRP Lit
 * shader, or the fourth scene load without it, runs NeilAssets.Build. Build reads the file,
 * creates the skeleton, skinned mesh, materials and a humanoid Avatar, and keeps them as one
 * inactive template. Each time the API asks for the model, GetTemplate measures the wearer's rig
 * once, derives a uniform scale and a hips offset from it, and writes both onto the shared
 * template before returning it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using ModelReplacement;
using ModelReplacement.AvatarBodyUpdater;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace NeilModel;

/// <summary>
/// The plugin cannot load without the model replacement API, whose registration call it uses, and
/// only soft-depends on More Suits, which supplies the suit on the rack.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
[BepInDependency("meow.ModelReplacementAPI", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("x753.More_Suits", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "syrelor.neilmodel";
    public const string Name = "Neil Model";
    public const string Version = "1.0.0";

    /// <summary>
    /// Set first in Awake and used as the shared logger by NeilAssets too.
    /// </summary>
    internal static ManualLogSource Log;

    /// <summary>
    /// The Look entries, CompressTextures and MaxSmoothness are read only while the model is built,
    /// whereas FitTo, ScaleMultiplier, HipsOffset and GenerateViewModel are read again on every
    /// GetTemplate call.
    /// </summary>
    internal static ConfigEntry<string> SuitNames;
    internal static ConfigEntry<string> FitTo;
    internal static ConfigEntry<float> ScaleMultiplier;
    internal static ConfigEntry<float> HipsOffset;
    internal static ConfigEntry<float> MaxSmoothness;
    internal static ConfigEntry<bool> CompressTextures;
    internal static ConfigEntry<bool> GenerateViewModel;
    internal static ConfigEntry<bool> Backpack;
    internal static ConfigEntry<bool> Wire;
    internal static ConfigEntry<bool> FacePaint;

    void Awake()
    {
        // Assigned before anything else because EnsureSuitTexture and the later steps write to it.
        Log = Logger;

        SuitNames = Config.Bind("General", "SuitNames", "Neil",
            "Comma separated suit names that turn the wearer into Neil.");
        FitTo = Config.Bind("Model", "FitTo", "Arms",
            new ConfigDescription(
                "What the automatic size is matched to. Arms: the hands land on the " +
                "player's hands (about as tall as a vanilla player). Legs: the legs are " +
                "as long as the player's (smaller, hands fall short).",
                new AcceptableValueList<string>("Arms", "Legs")));
        ScaleMultiplier = Config.Bind("Model", "ScaleMultiplier", 1f,
            "Extra scale on top of the automatic size.");
        HipsOffset = Config.Bind("Model", "HipsOffset", 0f,
            "Raises (positive) or lowers the model, in game units; a player is about " +
            "2.6 units tall. The soles are put on the floor automatically, use this " +
            "only to fine-tune.");
        MaxSmoothness = Config.Bind("Model", "MaxSmoothness", 0.75f,
            "Upper limit of surface smoothness. Lower it if the gear looks too shiny.");
        CompressTextures = Config.Bind("Performance", "CompressTextures", true,
            "Compress textures on load. Uses about a quarter of the video memory; " +
            "loading takes a little longer.");
        GenerateViewModel = Config.Bind("Model", "GenerateViewModel", false,
            "Let ModelReplacementAPI build first person arms from the model instead of " +
            "showing the vanilla arms.");
        Backpack = Config.Bind("Look", "Backpack", true,
            "Wear the backpack. Applied when the game starts.");
        Wire = Config.Bind("Look", "Wire", false,
            "Show the rope wound round his neck, arms and backpack. It has no physics " +
            "here, so it stretches when the arms move. Applied when the game starts.");
        FacePaint = Config.Bind("Look", "FacePaint", true,
            "Dark streaks on the face. Turn off for the clean face. Applied when the " +
            "game starts.");

        // Every asset lookup in NeilAssets.Find searches below this folder, the one holding the
        // plugin assembly, so it must be set before Build runs.
        NeilAssets.Directory = Path.GetDirectoryName(Info.Location);
        EnsureSuitTexture(NeilAssets.Directory);

        // Nothing is built here; the model waits for a scene load so that the render pipeline
        // shader can be found.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    // More Suits picks up the suit texture from a moresuits folder, so Neil.png is moved
    // into one if it is not already in such a folder.
    private static void EnsureSuitTexture(string directory)
    {
        try
        {
            // The search is recursive; any copy already inside a folder named moresuits, in any
            // letter case, counts as placed and ends the method.
            string[] found = Directory.GetFiles(directory, "Neil.png", SearchOption.AllDirectories);
            foreach (string file in found)
            {
                string parent = Path.GetFileName(Path.GetDirectoryName(file));
                if (string.Equals(parent, "moresuits", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            if (found.Length == 0)
            {
                Log.LogWarning("Neil.png (the suit texture for More Suits) is missing; " +
                               "the suit will not appear on the rack.");
                return;
            }
            // Otherwise the first copy found is moved into a moresuits folder directly under the
            // plugin folder, overwriting a file of the same name there; the delete follows the
            // copy, so a failed copy leaves the source in place.
            string target = Path.Combine(directory, "moresuits");
            Directory.CreateDirectory(target);
            File.Copy(found[0], Path.Combine(target, "Neil.png"), true);
            File.Delete(found[0]);
            Log.LogInfo("Moved Neil.png into " + target + ".");
        }
        catch (Exception e)
        {
            // Any file system failure is only logged, so plugin loading carries on.
            Log.LogWarning("Could not place Neil.png into a moresuits folder: " + e.Message);
        }
    }

    /// <summary>
    /// started makes the build run at most once; attempts counts scene loads that did not find the
    /// HDRP Lit shader.
    /// </summary>
    private static bool started;
    private static int attempts;

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (started)
        {
            return;
        }
        // The HDRP shader may not be loaded yet in the first scenes; wait a few scenes for it.
        if (Shader.Find("HDRP/Lit") == null && ++attempts < 4)
        {
            Log.LogInfo("Render pipeline not ready in scene '" + scene.name +
                        "', building the model on the next scene.");
            return;
        }
        // Set and unsubscribed before building, so a failed build is not retried on later scenes.
        started = true;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        try
        {
            float start = Time.realtimeSinceStartup;
            NeilAssets.Build();
            // Reached only after Build succeeded, so a failed build registers no suit. Example:
            // "Neil, Neil Alt," registers "Neil" and "Neil Alt", and the empty last piece is
            // skipped.
            foreach (string name in SuitNames.Value.Split(','))
            {
                string suit = name.Trim();
                if (suit.Length == 0)
                {
                    continue;
                }
                ModelReplacementAPI.RegisterSuitModelReplacement(suit, typeof(NeilReplacement));
                Log.LogInfo("Suit '" + suit + "' now wears the Neil model.");
            }
            Log.LogInfo("Neil model ready in " +
                        (Time.realtimeSinceStartup - start).ToString("0.0") + " s.");
        }
        catch (Exception e)
        {
            Log.LogError("Neil model could not be built, the suit will look like a " +
                         "normal suit.\n" + e);
        }
    }
}

/// <summary>
/// Builds the replacement body from the exported model file and sizes it to the player:
/// it is scaled to match the wearer's legs (or arms, per FitTo) and its feet are put on
/// the floor, measured from the mesh itself.
/// </summary>
internal static class NeilAssets
{
    /// <summary>
    /// Plugin folder, set by Awake; the root of every file search in Find.
    /// </summary>
    internal static string Directory;

    private const string ModelFile = "neil_model.bin";
    /// <summary>
    /// Ratios applied to the player's measured leg length to estimate the player's hips height
    /// (GetHipsOffset) and shoulder height (GetScale).
    /// </summary>
    private const float GameHipsPerLeg = 1.1868f;
    private const float GameShoulderPerLeg = 1.8379f;

    /// <summary>
    /// Assigned during Build; template is the inactive root handed to the API, offsets its
    /// OffsetBuilder, and meshBounds the recalculated mesh bounds.
    /// </summary>
    private static GameObject template;
    private static SkinnedMeshRenderer body;
    private static OffsetBuilder offsets;
    private static Bounds meshBounds;

    /// <summary>
    /// Taken from the model's rest pose at unit scale: limb lengths as summed joint distances, and
    /// heights of the hips and left upper arm above the lowest point of the mesh.
    /// </summary>
    private static float modelLeg;
    private static float modelArm;
    private static float modelHipsHeight;
    private static float modelShoulderHeight;

    /// <summary>
    /// Called per wearer; the template is one shared object, so scale and offset are rewritten on
    /// every call and must be set before the API instances it.
    /// </summary>
    internal static GameObject GetTemplate(PlayerControllerB player)
    {
        float scale = GetScale(player);
        template.transform.localScale = new Vector3(scale, scale, scale);
        offsets.rootPositionOffset = GetHipsOffset(scale);
        offsets.GenerateViewModel = Plugin.GenerateViewModel.Value;
        // The root takes this wearer's scale and the hips offset is computed for that scale, so a
        // template scaled by an earlier wearer never carries over.
        return template;
    }

    internal static float GetScale(PlayerControllerB player)
    {
        Measure(player);
        // Until a rig has been measured gameLeg stays -1, so the fallback scale 1.23 is used and
        // the FitTo branch is skipped. Example: gameLeg 0.8 and modelLeg 0.5 give 1.6 by legs.
        float byLegs = gameLeg > 0f ? gameLeg / modelLeg : 1.23f;
        float size = byLegs;
        if (gameLeg > 0f && gameArm > 0f && !string.Equals(Plugin.FitTo.Value, "Legs",
                                                           StringComparison.OrdinalIgnoreCase))
        {
            // Any FitTo value other than Legs, case ignored, takes this branch. Example: gameArm
            // 0.6 and modelArm 0.4 give 1.5; gameLeg 0.8 with modelShoulderHeight 1.0 gives 1.8379
            // × 0.8 ≈ 1.47; the average is about 1.49.
            float byArms = gameArm / modelArm;
            // The scale that puts his shoulders where the player's are.
            float byShoulders = GameShoulderPerLeg * gameLeg / modelShoulderHeight;
            size = 0.5f * (byArms + byShoulders);
        }
        // The user multiplier is clamped to 0.2 to 5, so 10 acts as 5 and 0 as 0.2.
        return size * Mathf.Clamp(Plugin.ScaleMultiplier.Value, 0.2f, 5f);
    }

    private static Vector3 GetHipsOffset(float scale)
    {
        // The offset is the scaled model hips height above its lowest point minus the player's
        // hips height estimated as 1.1868 × leg, plus the user value. Example: scale 1.5 and
        // modelHipsHeight 1.0 give 1.5, gameLeg 0.8 gives about 0.949, so up ≈ 0.551 before
        // HipsOffset; without a measurement only HipsOffset counts.
        float up = Plugin.HipsOffset.Value;
        if (gameLeg > 0f)
        {
            up += scale * modelHipsHeight - GameHipsPerLeg * gameLeg;
        }
        // World up re-expressed in the hips' rest frame.
        return Quaternion.Inverse(hipsRest) * Vector3.up * (up / gameHipsScale);
    }

    /// <summary>
    /// -1 marks the rig as not yet measured; Measure leaves these defaults until it sees a rig with
    /// all the expected bones, so it keeps trying on later calls. hipsRest is set by Build.
    /// </summary>
    private static float gameLeg = -1f;
    private static float gameArm = -1f;
    private static float gameHipsScale = 1f;
    private static Quaternion hipsRest = Quaternion.identity;

    private static void Measure(PlayerControllerB player)
    {
        // After one success gameLeg is positive and every later call returns here, so the first
        // measured wearer fixes the size for all. A null player, as in the log call below, also
        // returns.
        if (gameLeg > 0f || player == null || player.thisPlayerModel == null)
        {
            return;
        }
        // A later bone with a duplicate name overwrites an earlier one.
        var bones = new Dictionary<string, Transform>();
        foreach (Transform t in player.thisPlayerModel.bones)
        {
            if (t != null)
            {
                bones[t.name] = t;
            }
        }
        if (!bones.TryGetValue("thigh.L", out Transform thigh) ||
            !bones.TryGetValue("shin.L", out Transform shin) ||
            !bones.TryGetValue("foot.L", out Transform foot) ||
            !bones.TryGetValue("arm.L_upper", out Transform arm) ||
            !bones.TryGetValue("arm.L_lower", out Transform forearm) ||
            !bones.TryGetValue("hand.L", out Transform hand) ||
            !bones.TryGetValue("spine", out Transform spine))
        {
            Plugin.Log.LogWarning("The player rig has unexpected bone names; using the default size.");
            return;
        }
        // World distances between joint positions in the player's current pose, left side only.
        gameLeg = Vector3.Distance(thigh.position, shin.position) + Vector3.Distance(shin.position, foot.position);
        gameArm = Vector3.Distance(arm.position, forearm.position) + Vector3.Distance(forearm.position, hand.position);
        // Kept above zero because GetHipsOffset divides by it.
        gameHipsScale = Mathf.Max(spine.lossyScale.y, 0.0001f);

        // GetScale(null) re-enters Measure, which returns at once now that gameLeg is set, so this
        // only computes the scale for the log line.
        float size = GetScale(null);
        Plugin.Log.LogInfo("Player leg " + gameLeg.ToString("0.000") + ", arm " + gameArm.ToString("0.000") +
                           "; model leg " + modelLeg.ToString("0.000") + ", arm " + modelArm.ToString("0.000") +
                           "; fit '" + Plugin.FitTo.Value + "' gives scale " + size.ToString("0.000") +
                           ", hips offset " + GetHipsOffset(size).ToString("0.000") + ".");
    }

    internal static void Build()
    {
        // Build throws on any failure; OnSceneLoaded catches it and then registers no suit.
        string file = Find(ModelFile);
        if (file == null)
        {
            throw new FileNotFoundException(ModelFile + " not found under " + Directory);
        }

        BoneInfo[] bones;
        Vector3[] verts, normals;
        Vector2[] uvs;
        BoneWeight[] weights;
        string[] materialNames;
        int[][] triangles;
        // Layout: a 4-character tag and version 1; bone, vertex and submesh counts; per bone two
        // length-prefixed strings, parent index, human bone index, world position and rotation;
        // then positions, normals, UVs, four byte bone indices and four float weights per vertex
        // as separate arrays; then per submesh a material name and its int32 indices. BinaryReader
        // reads all values little-endian.
        using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
        {
            if (new string(r.ReadChars(4)) != "HGLC" || r.ReadUInt32() != 1)
            {
                throw new InvalidDataException("unexpected model file header");
            }
            int boneCount = (int)r.ReadUInt32();
            int vertCount = (int)r.ReadUInt32();
            int setCount = (int)r.ReadUInt32();

            bones = new BoneInfo[boneCount];
            for (int i = 0; i < boneCount; i++)
            {
                var b = new BoneInfo();
                b.Name = ReadString(r);
                b.Driver = ReadString(r);
                b.Parent = r.ReadInt32();
                b.Human = r.ReadInt32();
                b.Position = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                b.Rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                bones[i] = b;
            }

            float[] pos = ReadFloats(r, vertCount * 3);
            float[] nor = ReadFloats(r, vertCount * 3);
            float[] uv = ReadFloats(r, vertCount * 2);
            // Bone indices are single bytes, so only the first 256 bones can carry skin weights.
            byte[] ids = r.ReadBytes(vertCount * 4);
            float[] wgt = ReadFloats(r, vertCount * 4);
            verts = new Vector3[vertCount];
            normals = new Vector3[vertCount];
            uvs = new Vector2[vertCount];
            weights = new BoneWeight[vertCount];
            for (int v = 0; v < vertCount; v++)
            {
                verts[v] = new Vector3(pos[v * 3], pos[v * 3 + 1], pos[v * 3 + 2]);
                normals[v] = new Vector3(nor[v * 3], nor[v * 3 + 1], nor[v * 3 + 2]);
                uvs[v] = new Vector2(uv[v * 2], uv[v * 2 + 1]);
                weights[v] = new BoneWeight
                {
                    boneIndex0 = ids[v * 4], weight0 = wgt[v * 4],
                    boneIndex1 = ids[v * 4 + 1], weight1 = wgt[v * 4 + 1],
                    boneIndex2 = ids[v * 4 + 2], weight2 = wgt[v * 4 + 2],
                    boneIndex3 = ids[v * 4 + 3], weight3 = wgt[v * 4 + 3],
                };
            }

            materialNames = new string[setCount];
            triangles = new int[setCount][];
            for (int s = 0; s < setCount; s++)
            {
                materialNames[s] = ReadString(r);
                // count is the number of indices, not triangles, each 4 bytes and copied straight
                // into ints.
                int count = (int)r.ReadUInt32();
                byte[] raw = r.ReadBytes(count * 4);
                var tris = new int[count];
                Buffer.BlockCopy(raw, 0, tris, 0, raw.Length);
                triangles[s] = tris;
            }
        }

        // --- skeleton ---
        var skeletonRoot = new GameObject("NeilModel");
        // The root sits at the origin without rotation, so the world values from the file form the
        // rest pose in which the bindposes below are taken.
        skeletonRoot.transform.position = Vector3.zero;
        skeletonRoot.transform.rotation = Quaternion.identity;
        var bone = new Transform[bones.Length];
        var byName = new Dictionary<string, Transform>();
        for (int i = 0; i < bones.Length; i++)
        {
            var go = new GameObject(bones[i].Name);
            // A parent index must refer to an earlier bone; a negative one hangs the bone under
            // the root. Position and rotation are set after parenting because the file stores
            // world values.
            go.transform.SetParent(bones[i].Parent < 0 ? skeletonRoot.transform : bone[bones[i].Parent], false);
            go.transform.position = bones[i].Position;
            go.transform.rotation = bones[i].Rotation;
            bone[i] = go.transform;
            byName[bones[i].Name] = go.transform;
        }
        // These bone names must exist in the file, or the dictionary lookup throws and the build
        // is aborted.
        modelLeg = Vector3.Distance(byName["LeftUpperLeg"].position, byName["LeftLowerLeg"].position)
                 + Vector3.Distance(byName["LeftLowerLeg"].position, byName["LeftFoot"].position);
        modelArm = Vector3.Distance(byName["LeftUpperArm"].position, byName["LeftLowerArm"].position)
                 + Vector3.Distance(byName["LeftLowerArm"].position, byName["LeftHand"].position);
        hipsRest = byName["Hips"].rotation;

        // --- skinned mesh ---
        var bodyObject = new GameObject("Body");
        bodyObject.transform.SetParent(skeletonRoot.transform, false);

        var mesh = new Mesh();
        mesh.name = "Neil";
        // 32-bit indices allow meshes of more than 65535 vertices.
        mesh.indexFormat = IndexFormat.UInt32;
        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.boneWeights = weights;

        var bind = new Matrix4x4[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            // Body sits at identity under the root, so each bindpose equals the inverse of its
            // bone's rest world matrix.
            bind[i] = bone[i].worldToLocalMatrix * bodyObject.transform.localToWorldMatrix;
        }
        mesh.bindposes = bind;

        var materialNamesToUse = new List<string>();
        var trianglesToUse = new List<int[]>();
        // A material name may end in '#part'; for example "gear#backpack" keeps its triangles as
        // material "gear" only when Backpack is on, while names without '#' are always kept.
        for (int s = 0; s < materialNames.Length; s++)
        {
            int marker = materialNames[s].IndexOf('#');
            if (marker >= 0 && !PartEnabled(materialNames[s].Substring(marker + 1)))
            {
                continue;
            }
            materialNamesToUse.Add(marker >= 0 ? materialNames[s].Substring(0, marker) : materialNames[s]);
            trianglesToUse.Add(triangles[s]);
        }
        // The submesh count matches the kept sets, so submesh s pairs with materials[s] below.
        mesh.subMeshCount = trianglesToUse.Count;
        for (int s = 0; s < trianglesToUse.Count; s++)
        {
            // Bounds are not computed per submesh because RecalculateBounds runs once after all of
            // them.
            mesh.SetTriangles(trianglesToUse[s], s, false);
        }
        mesh.RecalculateBounds();
        // Tangents are needed by the tangent-space normal map that BuildMaterial may set.
        mesh.RecalculateTangents();
        meshBounds = mesh.bounds;
        // Heights are taken from the lowest point of the mesh, so the offset built from them puts
        // that point level with the player's estimated foot height.
        modelHipsHeight = byName["Hips"].position.y - meshBounds.min.y;
        modelShoulderHeight = byName["LeftUpperArm"].position.y - meshBounds.min.y;

        var materials = new Material[materialNamesToUse.Count];
        var shader = Shader.Find("HDRP/Lit");
        if (shader == null)
        {
            throw new InvalidOperationException("shader HDRP/Lit is not available");
        }
        // Submeshes with the same material name share one Material, so each set's textures are
        // loaded once.
        var made = new Dictionary<string, Material>();
        for (int s = 0; s < materialNamesToUse.Count; s++)
        {
            if (!made.TryGetValue(materialNamesToUse[s], out Material m))
            {
                m = BuildMaterial(shader, materialNamesToUse[s]);
                made.Add(materialNamesToUse[s], m);
            }
            materials[s] = m;
        }

        body = bodyObject.AddComponent<SkinnedMeshRenderer>();
        body.sharedMesh = mesh;
        body.bones = bone;
        body.rootBone = null;
        body.sharedMaterials = materials;
        body.localBounds = meshBounds;
        body.quality = SkinQuality.Bone4;

        // --- humanoid avatar ---
        var human = new List<HumanBone>();
        var skeleton = new List<SkeletonBone>();
        skeleton.Add(ToSkeletonBone(skeletonRoot.transform));
        for (int i = 0; i < bones.Length; i++)
        {
            skeleton.Add(ToSkeletonBone(bone[i]));
            // Only bones whose human index lies within HumanTrait's range are mapped, the index
            // choosing the name from HumanTrait.BoneName; the rest stay plain skeleton bones.
            if (bones[i].Human >= 0 && bones[i].Human < HumanTrait.BoneCount)
            {
                human.Add(new HumanBone
                {
                    boneName = bones[i].Name,
                    humanName = HumanTrait.BoneName[bones[i].Human],
                    limit = { useDefaultValues = true },
                });
            }
        }
        var description = new HumanDescription
        {
            human = human.ToArray(),
            skeleton = skeleton.ToArray(),
            upperArmTwist = 0.5f,
            lowerArmTwist = 0.5f,
            upperLegTwist = 0.5f,
            lowerLegTwist = 0.5f,
            armStretch = 0.05f,
            legStretch = 0.05f,
            feetSpacing = 0f,
            hasTranslationDoF = false,
        };
        Avatar avatar = AvatarBuilder.BuildHumanAvatar(skeletonRoot, description);
        avatar.name = "NeilAvatar";
        // An invalid avatar destroys the whole built hierarchy and throws, so no template is kept.
        if (!avatar.isValid || !avatar.isHuman)
        {
            Object.Destroy(skeletonRoot);
            throw new InvalidOperationException("the humanoid avatar is not valid " +
                                                "(see the Unity log above for the bone it rejects)");
        }
        var animator = skeletonRoot.AddComponent<Animator>();
        animator.avatar = avatar;
        // Root motion is off so animation never moves the root; AlwaysAnimate keeps the bones
        // updating when the model is off screen.
        animator.applyRootMotion = false;
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        // --- item anchor and the component the API drives the model through ---
        var holder = new GameObject("ItemHolder");
        // Held items attach under the right hand bone through OffsetBuilder.itemHolder.
        holder.transform.SetParent(byName["RightHand"], false);
        offsets = skeletonRoot.AddComponent<OffsetBuilder>();
        offsets.itemHolder = holder;

        int driven = 0;
        foreach (BoneInfo b in bones)
        {
            // Counts only bones that have a driver and a human index and that the avatar really
            // maps to the same transform; the number is used for the log only.
            if (b.Driver.Length > 0 && b.Human >= 0 && b.Human < HumanTrait.BoneCount &&
                animator.GetBoneTransform((HumanBodyBones)b.Human) == byName[b.Name])
            {
                driven++;
            }
        }
        Plugin.Log.LogInfo("Built Neil: " + verts.Length + " vertices, " + bones.Length +
                           " bones, " + driven + " of them driven by the player rig, bounds " +
                           meshBounds.size.ToString("0.00") + ".");

        // The template survives scene changes and stays inactive; ModelReplacementAPI
        // instances it when the suit is worn.
        Object.DontDestroyOnLoad(skeletonRoot);
        skeletonRoot.SetActive(false);
        // Assigned last, so GetTemplate only ever sees a fully built model.
        template = skeletonRoot;
    }

    /// <summary>
    /// Local values, because each skeleton bone is described relative to its parent.
    /// </summary>
    private static SkeletonBone ToSkeletonBone(Transform t)
    {
        return new SkeletonBone
        {
            name = t.name,
            position = t.localPosition,
            rotation = t.localRotation,
            scale = t.localScale,
        };
    }

    /// <summary>
    /// Only "backpack" and "wire" can be switched off; any other part name is always drawn.
    /// </summary>
    private static bool PartEnabled(string part)
    {
        if (part == "backpack")
        {
            return Plugin.Backpack.Value;
        }
        return part == "wire" ? Plugin.Wire.Value : true;
    }

    private static Material BuildMaterial(Shader lit, string set)
    {
        var mat = new Material(lit);
        mat.name = "Neil_" + set;
        // The base colour is multiplied with the map, so it is set to white.
        mat.SetColor("_BaseColor", Color.white);

        // alpha becomes true only when the base colour image decodes into a four-channel format,
        // which turns on the alpha cutout block below.
        bool alpha = false;
        string baseColorName = "neil_" + set + "_bc";
        // The clean face image replaces the default only for the face set, with FacePaint off, and
        // only when that image exists.
        if (set == "face" && !Plugin.FacePaint.Value && FindImage("neil_face_clean_bc") != null)
        {
            baseColorName = "neil_face_clean_bc";
        }
        // Colour maps load as sRGB; the normal and _agm maps below load as linear data.
        Texture2D bc = LoadImage(baseColorName, false);
        if (bc != null)
        {
            alpha = bc.format == TextureFormat.ARGB32 || bc.format == TextureFormat.RGBA32;
            Finish(bc, true);
            mat.SetTexture("_BaseColorMap", bc);
        }

        Texture2D n = LoadImage("neil_" + set + "_n", true);
        if (n != null)
        {
            // Reading pixels needs a readable texture, which LoadImage leaves with markNonReadable
            // false.
            Color32[] px = n.GetPixels32();
            for (int i = 0; i < px.Length; i++)
            {
                // Repacked into the DXT5nm layout: X in alpha, Y in green, the rest white.
                px[i] = new Color32(255, px[i].g, 255, px[i].r);
            }
            Texture2D normal = FromPixels(n, px, "neil_" + set + "_n");
            mat.SetTexture("_NormalMap", normal);
            mat.SetFloat("_NormalScale", 1f);
            mat.EnableKeyword("_NORMALMAP");
            mat.EnableKeyword("_NORMALMAP_TANGENT_SPACE");
        }

        // The _agm map holds occlusion, gloss and metallic in red, green and blue; HDRP's
        // mask map wants metallic, occlusion, detail mask and smoothness.
        Texture2D agm = LoadImage("neil_" + set + "_agm", true);
        if (agm != null)
        {
            Color32[] px = agm.GetPixels32();
            for (int i = 0; i < px.Length; i++)
            {
                // Per pixel: metallic from blue, occlusion from red, detail mask 0, smoothness
                // from green.
                px[i] = new Color32(px[i].b, px[i].r, 0, px[i].g);
            }
            Texture2D mask = FromPixels(agm, px, "neil_" + set + "_mask");
            mat.SetTexture("_MaskMap", mask);
            mat.EnableKeyword("_MASKMAP");
            // With ranges of 0 to 1 the mask values pass through unchanged and only smoothness is
            // capped; MaxSmoothness 0.75 maps a full green of 255 to 0.75, and settings outside 0
            // to 1 are clamped.
            mat.SetFloat("_Metallic", 1f);
            mat.SetFloat("_MetallicRemapMin", 0f);
            mat.SetFloat("_MetallicRemapMax", 1f);
            mat.SetFloat("_AORemapMin", 0f);
            mat.SetFloat("_AORemapMax", 1f);
            mat.SetFloat("_SmoothnessRemapMin", 0f);
            mat.SetFloat("_SmoothnessRemapMax",
                         Mathf.Clamp01(Plugin.MaxSmoothness.Value));
        }
        else
        {
            // Without a mask map the surface is non-metallic with a fixed smoothness of 0.3.
            mat.SetFloat("_Metallic", 0f);
            mat.SetFloat("_Smoothness", 0.3f);
        }

        if (alpha)
        {
            // Pixels under 0.33 alpha are cut out and both faces are drawn.
            mat.SetFloat("_AlphaCutoffEnable", 1f);
            mat.SetFloat("_AlphaCutoff", 0.33f);
            mat.SetFloat("_DoubleSidedEnable", 1f);
            mat.SetFloat("_CullMode", (float)CullMode.Off);
            mat.SetFloat("_CullModeForward", (float)CullMode.Off);
            mat.EnableKeyword("_ALPHATEST_ON");
            mat.EnableKeyword("_DOUBLESIDED_ON");
            mat.renderQueue = (int)RenderQueue.AlphaTest;
        }

        // Lets HDRP settle its own keywords and passes from the properties set above.
        try
        {
            Validate(mat);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("HDRP material validation is unavailable (" + e.GetType().Name +
                                  "); keywords set by hand.");
        }
        return mat;
    }

    // Kept in its own method so a failure to load the HDRP call is caught by the caller.
    private static void Validate(Material m)
    {
        HDMaterial.ValidateMaterial(m);
    }

    private static string FindImage(string name)
    {
        // PNG wins over JPG when both exist.
        string path = Find(name + ".png");
        return path != null ? path : Find(name + ".jpg");
    }

    private static Texture2D LoadImage(string name, bool linear)
    {
        string path = FindImage(name);
        if (path == null)
        {
            Plugin.Log.LogWarning("Texture " + name + " is missing.");
            return null;
        }
        // The 2×2 size is a placeholder that LoadImage replaces with the image's size; linear
        // false means sRGB sampling.
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true, linear);
        if (!ImageConversion.LoadImage(tex, File.ReadAllBytes(path), false))
        {
            Plugin.Log.LogWarning("Texture " + path + " could not be decoded.");
            Object.Destroy(tex);
            return null;
        }
        tex.name = name;
        return tex;
    }

    // Builds a linear texture with a full mip chain from repacked pixels and drops the source.
    private static Texture2D FromPixels(Texture2D source, Color32[] pixels, string name)
    {
        var tex = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true, true);
        tex.name = name;
        tex.SetPixels32(pixels);
        // Mipmaps are generated while the pixels are still readable, before Finish may compress
        // them.
        tex.Apply(true, false);
        Object.Destroy(source);
        Finish(tex, false);
        return tex;
    }

    private static void Finish(Texture2D tex, bool alreadyApplied)
    {
        tex.wrapMode = TextureWrapMode.Repeat;
        tex.filterMode = FilterMode.Trilinear;
        tex.anisoLevel = 4;
        // Compression runs only when both sides are multiples of 4; 1024×1024 is compressed,
        // 1000×750 is not.
        if (Plugin.CompressTextures.Value && tex.width % 4 == 0 && tex.height % 4 == 0)
        {
            tex.Compress(true);
        }
        // makeNoLongerReadable frees the CPU copy, so the pixels cannot be read back afterwards.
        tex.Apply(false, true);
    }

    private static string Find(string fileName)
    {
        // Lookup order: plugin folder, its neil subfolder, then the first match anywhere below the
        // plugin folder; null when nothing is found.
        string direct = Path.Combine(Directory, fileName);
        if (File.Exists(direct))
        {
            return direct;
        }
        string inFolder = Path.Combine(Path.Combine(Directory, "neil"), fileName);
        if (File.Exists(inFolder))
        {
            return inFolder;
        }
        string[] found = System.IO.Directory.GetFiles(Directory, fileName, SearchOption.AllDirectories);
        return found.Length > 0 ? found[0] : null;
    }

    private static string ReadString(BinaryReader r)
    {
        // A string is a 16-bit byte length followed by that many UTF-8 bytes.
        int length = r.ReadUInt16();
        return Encoding.UTF8.GetString(r.ReadBytes(length));
    }

    private static float[] ReadFloats(BinaryReader r, int count)
    {
        byte[] raw = r.ReadBytes(count * 4);
        // A short read means the file ended early; the check stops a partial array from being
        // copied.
        if (raw.Length != count * 4)
        {
            throw new EndOfStreamException("model file is truncated");
        }
        var values = new float[count];
        Buffer.BlockCopy(raw, 0, values, 0, raw.Length);
        return values;
    }

    /// <summary>
    /// One bone record from the model file: Parent indexes the bone array or is negative for the
    /// root, Human is a HumanBodyBones index or negative, and Driver is only tested for being
    /// non-empty.
    /// </summary>
    private class BoneInfo
    {
        public string Name;
        public string Driver;
        public int Parent;
        public int Human;
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
