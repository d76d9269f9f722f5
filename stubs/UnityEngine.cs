// Stand-in for the Unity engine, which can't be had here. It holds only the members that src/ calls
// and that example/ needs for the host's part, doing plain work: objects, transforms, meshes,
// textures and materials keep what they are given; nothing is rendered or animated.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using StbImageSharp;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // Nothing is freed here; a destroyed GameObject leaves its parent and goes inactive.
        public static void Destroy(Object obj)
        {
            // Only a GameObject is affected here: a component passed in stays on its object,
            // whereas Unity removes it. The change also happens at once, while Unity waits until
            // after the current update loop.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                go.SetActive(false);
            }
        }

        // No scene load unloads anything here, so every object already survives one.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Copies the hierarchy and its components; references to objects inside the copied
        // hierarchy are pointed at their copies, as Unity does.
        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<object, object>();
            GameObject copy = Copy(original, null, copies);
            copy.name = original.name + "(Clone)";
            object Map(object value) => value != null && copies.TryGetValue(value, out object to) ? to : value;
            foreach (Component component in copies.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (Type t = component.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                            BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);
                        if (value is Object[] array)
                        {
                            var mapped = (Object[])array.Clone();
                            for (int i = 0; i < mapped.Length; i++)
                            {
                                mapped[i] = (Object)Map(array[i]);
                            }
                            value = mapped;
                        }
                        field.SetValue(component, Map(value));
                    }
                }
            }
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            var go = new GameObject(original.name);
            go.SetActive(original.activeSelf);
            copies[original] = go;
            copies[original.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components)
            {
                // Copies are shallow clones and no Awake runs on them, unlike Unity, which runs
                // Awake on the scripts of an active clone. Array fields other than object arrays
                // stay shared with the original here, whereas Unity copies each serialized array.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = go;
                go.components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in original.transform.children.ToArray())
            {
                Copy(child.gameObject, go.transform, copies);
            }
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            // Awake runs as the component is added; it may be declared on a base class.
            for (Type t = componentType; t != null; t = t.BaseType)
            {
                MethodInfo awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                        BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake != null)
                {
                    awake.Invoke(component, null);
                    break;
                }
            }
            return component;
        }

        /// <summary>
        /// The transform is kept outside the component list, so GetComponent&lt;Transform&gt;()
        /// gives null here, where Unity returns the object's transform.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    // Local values are kept; world values are composed through the parents.
    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform(GameObject owner)
        {
            gameObject = owner;
        }

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            // Only position and rotation are kept when worldPositionStays is set. localScale is
            // left as it was, whereas Unity also rescales it against the new parent.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 outer = parent == null ? Vector3.one : parent.lossyScale;
                return new Vector3(outer.x * localScale.x, outer.y * localScale.y, outer.z * localScale.z);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 s = localScale;
                Matrix4x4 local = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f / s.x, 1f / s.y, 1f / s.z))
                                * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one)
                                * Matrix4x4.TRS(Vector3.zero - localPosition, Quaternion.identity, Vector3.one);
                return parent == null ? local : local * parent.worldToLocalMatrix;
            }
        }

        internal Transform FindInHierarchy(string boneName)
        {
            return name == boneName ? this : children.Select(c => c.FindInHierarchy(boneName)).FirstOrDefault(t => t != null);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public string ToString(string format)
        {
            return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) +
                   ", " + z.ToString(format, CultureInfo.InvariantCulture) + ")";
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                                  a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                                  a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                                  a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2u x (u x v + w v), with u the vector part.
            var t = new Vector3(q.y * v.z - q.z * v.y + q.w * v.x, q.z * v.x - q.x * v.z + q.w * v.y, q.x * v.y - q.y * v.x + q.w * v.z);
            return v + new Vector3(q.y * t.z - q.z * t.y, q.z * t.x - q.x * t.z, q.x * t.y - q.y * t.x) * 2f;
        }
    }

    public struct Matrix4x4
    {
        // Row by row.
        private float[] m;

        /// <summary>
        /// A default Matrix4x4 here has no array, so multiplying it or applying it to a point
        /// throws, whereas Unity's default is the all-zero matrix. Only TRS and the product build
        /// usable matrices.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m = new[]
                {
                    (1f - 2f * (y * y + z * z)) * s.x, 2f * (x * y - z * w) * s.y, 2f * (x * z + y * w) * s.z, pos.x,
                    2f * (x * y + z * w) * s.x, (1f - 2f * (x * x + z * z)) * s.y, 2f * (y * z - x * w) * s.z, pos.y,
                    2f * (x * z - y * w) * s.x, 2f * (y * z + x * w) * s.y, (1f - 2f * (x * x + y * y)) * s.z, pos.z,
                    0f, 0f, 0f, 1f,
                },
            };
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new float[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i * 4 + j] += a.m[i * 4 + k] * b.m[k * 4 + j];
                    }
                }
            }
            return new Matrix4x4 { m = r };
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(m[0] * p.x + m[1] * p.y + m[2] * p.z + m[3],
                               m[4] * p.x + m[5] * p.y + m[6] * p.z + m[7],
                               m[8] * p.x + m[9] * p.y + m[10] * p.z + m[11]);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public struct Bounds
    {
        public Vector3 min { get; internal set; }
        public Vector3 max { get; internal set; }
        public Vector3 size => max - min;
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts when Time is first used, not when the program starts, so the first read
        /// is near zero however long the host has already run.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public sealed class Mesh : Object
    {
        private int[][] submeshes = new int[0][];

        public IndexFormat indexFormat { get; set; }
        /// <summary>
        /// These arrays are kept and handed back as given. Unity copies them both ways, so here
        /// editing an array after setting it, or one that was read back, changes the mesh.
        /// </summary>
        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public BoneWeight[] boneWeights { get; set; }
        public Matrix4x4[] bindposes { get; set; }
        public Bounds bounds { get; private set; }

        public int subMeshCount
        {
            get => submeshes.Length;
            set => Array.Resize(ref submeshes, value);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            submeshes[submesh] = triangles;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        /// <summary>
        /// An empty vertex array makes the Min calls throw here, where Unity gives empty bounds.
        /// </summary>
        public void RecalculateBounds()
        {
            bounds = new Bounds
            {
                min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z)),
                max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z)),
            };
        }

        // Tangents only serve a renderer's normal mapping, and there is no renderer here.
        public void RecalculateTangents()
        {
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> available = new Dictionary<string, Shader>();

        public static Shader Find(string name) => available.TryGetValue(name, out Shader shader) ? shader : null;

        // The host's part: a shader can be found once the game's render pipeline has loaded it.
        public static void MakeAvailable(string name) => available[name] = new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;

        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public float GetFloat(string name) => properties.TryGetValue(name, out object value) ? (float)value : 0f;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out object value) ? (Texture)value : null;
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    // The pixels stay in memory: there is no GPU to upload them to.
    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        /// <summary>
        /// mipChain and linear are ignored: there is one level and no colour space. Unity allocates
        /// mip levels when mipChain is set and skips the sRGB conversion for a linear texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Reinitialize(width, height, textureFormat, new Color32[width * height]);
        }

        public TextureFormat format { get; private set; }

        internal void Reinitialize(int width, int height, TextureFormat format, Color32[] pixels)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            this.pixels = pixels;
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        /// <summary>
        /// makeNoLongerReadable is ignored, so the pixels stay readable. Unity uploads the texture
        /// here, and when that flag is set it frees the CPU copy, after which GetPixels32 throws.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// Only the format label changes; the pixels keep their exact values. Unity would encode
        /// them into lossy blocks.
        /// </summary>
        public void Compress(bool highQuality) => format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5;
    }

    public static class ImageConversion
    {
        /// <summary>
        /// markNonReadable is ignored, so the texture stays readable, whereas Unity drops its CPU
        /// copy when it is true.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            var pixels = new Color32[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Unity's rows run from the bottom up, the file's from the top down.
                int at = ((image.Height - 1 - i / image.Width) * image.Width + i % image.Width) * 4;
                pixels[i] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
            }
            bool alpha = image.SourceComp == ColorComponents.RedGreenBlueAlpha || image.SourceComp == ColorComponents.GreyAlpha;
            tex.Reinitialize(image.Width, image.Height, alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, pixels);
            return true;
        }
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4,
    }

    public class SkinnedMeshRenderer : Component
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; }
        public Transform rootBone { get; set; }
        public Material[] sharedMaterials { get; set; }
        public Bounds localBounds { get; set; }
        public SkinQuality quality { get; set; }
    }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate,
        LeftIndexDistal, LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal,
        LeftRingIntermediate, LeftRingDistal, LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate,
        RightIndexDistal, RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal,
        RightRingIntermediate, RightRingDistal, RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone,
    }

    public static class HumanTrait
    {
        public static int BoneCount => (int)HumanBodyBones.LastBone;

        // Unity's human bone names in HumanBodyBones order; the finger names are spelt with spaces.
        public static string[] BoneName { get; } = Enumerable.Range(0, BoneCount)
            .Select(i => Regex.Replace(((HumanBodyBones)i).ToString(), "(?<=.)(Thumb|Index|Middle|Ring|Little|Proximal|Intermediate|Distal)", " $1"))
            .ToArray();
    }

    public struct HumanLimit
    {
        public bool useDefaultValues;
    }

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
        public HumanLimit limit;
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist, lowerArmTwist, upperLegTwist, lowerLegTwist, armStretch, legStretch, feetSpacing;
        public bool hasTranslationDoF;
    }

    public sealed class Avatar : Object
    {
        // Human bone name to the name of the bone that plays it.
        internal readonly Dictionary<string, string> bones = new Dictionary<string, string>();

        public bool isValid { get; internal set; }
        public bool isHuman { get; internal set; }
    }

    public static class AvatarBuilder
    {
        private static readonly HumanBodyBones[] Required =
        {
            HumanBodyBones.Hips, HumanBodyBones.Spine, HumanBodyBones.Head,
            HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot,
            HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot,
            HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
            HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
        };

        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription)
        {
            var avatar = new Avatar();
            foreach (HumanBone bone in humanDescription.human.Where(b => go.transform.FindInHierarchy(b.boneName) != null))
            {
                avatar.bones[bone.humanName] = bone.boneName;
            }
            // Validity here rests only on bone names found in the hierarchy and on the fifteen
            // required bones. The skeleton poses, twist, stretch and feet values are ignored,
            // while Unity also checks how the bones are parented and reads the skeleton.
            avatar.isValid = avatar.isHuman = Required.All(b => avatar.bones.ContainsKey(HumanTrait.BoneName[(int)b]));
            return avatar;
        }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate,
        CullUpdateTransforms,
        CullCompletely,
    }

    public class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return avatar.bones.TryGetValue(HumanTrait.BoneName[(int)humanBoneId], out string bone) ? transform.FindInHierarchy(bone) : null;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }

    public enum CullMode
    {
        Off,
        Front,
        Back,
    }

    public enum RenderQueue
    {
        Geometry = 2000,
        AlphaTest = 2450,
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public static class HDMaterial
    {
        // HDRP settles a material's keywords and passes for its renderer; there is none here.
        public static void ValidateMaterial(Material material)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Nothing is unloaded: the scene only has a name, and loading it raises sceneLoaded.
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
