// Stand-in for the Unity engine's built-in components and assets: Camera (a perspective projection),
// GeometryUtility, GUITexture/GUIText (screen rects, HitTest), Animation/AnimationState (clips advance with game
// time; a clip without art is one second long), AudioSource/AudioClip (it logs play, pause and stop), ParticleSystem
// (it logs when played), Mesh/MeshFilter/Renderer/Material/CombineInstance (they hold their data),
// Texture/Texture2D/RenderTexture, TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        internal float nearClipPlane = 0.3f;
        internal float farClipPlane = 1000f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// The aspect comes from the screen size alone. targetTexture and any viewport rect are
        /// ignored, while Unity's camera derives its aspect from the area it renders to.
        /// </summary>
        internal float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.s_Objects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null && c.enabled)
                            return c;
                    }
                return null;
            }
        }

        public static Camera mainCamera { get { return main; } }

        // nothing is drawn
        public void Render()
        {
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tanY = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((2f * position.x / Screen.width - 1f) * tanY * aspect, (2f * position.y / Screen.height - 1f) * tanY, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        // x, y in pixels from the bottom left; z the distance in front of the camera
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanY = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = local.x / (local.z * tanY * aspect), y = local.y / (local.z * tanY);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class GeometryUtility
    {
        // left, right, bottom, top, near, far; normals point into the frustum, as Unity's
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float tanY = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tanX = tanY * camera.aspect;
            Quaternion rot = camera.transform.rotation;
            Vector3 eye = camera.transform.position, forward = rot * new Vector3(0f, 0f, 1f);
            return new[]
            {
                new Plane(rot * new Vector3(1f, 0f, tanX), eye),
                new Plane(rot * new Vector3(-1f, 0f, tanX), eye),
                new Plane(rot * new Vector3(0f, 1f, tanY), eye),
                new Plane(rot * new Vector3(0f, -1f, tanY), eye),
                new Plane(forward, eye + forward * camera.nearClipPlane),
                new Plane(forward * -1f, eye + forward * camera.farClipPlane),
            };
        }
    }

    public class GUIElement : Behaviour
    {
        // the transform's viewport position times the screen size, plus the inset (GUITexture) or offset (GUIText)
        internal virtual Rect screenRect
        {
            get { return new Rect(transform.position.x * Screen.width, transform.position.y * Screen.height, 0f, 0f); }
        }

        public bool HitTest(Vector3 screenPosition, Camera camera)
        {
            return screenRect.Contains(new Vector2(screenPosition.x, screenPosition.y));
        }
    }

    public sealed class GUITexture : GUIElement
    {
        public Texture texture { get; set; }
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset { get; set; }

        internal override Rect screenRect
        {
            get
            {
                Rect r = base.screenRect;
                // The transform's scale adds nothing to the size, where Unity's GUITexture sizes
                // its rect as localScale times the screen size plus the inset. Here pixelInset
                // alone sets the width and height.
                return new Rect(r.x + pixelInset.x, r.y + pixelInset.y, pixelInset.width, pixelInset.height);
            }
        }
    }

    public sealed class GUIText : GUIElement
    {
        public string text { get; set; } = "";
        public Vector2 pixelOffset { get; set; }

        internal override Rect screenRect
        {
            get
            {
                Rect r = base.screenRect;
                // The rect has no width or height, so the text covers no area for HitTest, where
                // Unity tests against the drawn text.
                return new Rect(r.x + pixelOffset.x, r.y + pixelOffset.y, 0f, 0f);
            }
        }
    }

    public enum AnimationPlayMode
    {
        Stop = 0,
        Queue = 1,
        Mix = 2,
    }

    public sealed class AnimationState
    {
        internal string m_Name;
        private float m_Length = 1f;

        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return m_Length; } }
        public bool enabled { get; set; }

        public float normalizedTime
        {
            get { return time / m_Length; }
            set { time = value * m_Length; }
        }

        internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
    }

    public sealed class Animation : Behaviour
    {
        public string clip { get; set; } // the default clip's name, for Play() and playAutomatically
        public bool playAutomatically { get; set; } = true;
        private bool m_AutoPlayed;
        private Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        private List<string> m_Queue = new List<string>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                // An unknown name gets a new one-second state here, so Play and PlayQueued accept
                // any name. Unity's indexer gives null for a clip the component does not hold.
                if (!m_States.TryGetValue(name, out state))
                    m_States[name] = state = new AnimationState { m_Name = name };
                return state;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States.Values)
                    if (s.enabled)
                        return true;
                return false;
            }
        }

        public bool Play()
        {
            string name = clip;
            if (name == null)
                foreach (string key in m_States.Keys)
                {
                    name = key;
                    break;
                }
            return name != null && Play(name);
        }

        // stops the other clips; a clip already playing goes on without rewinding, as in Unity
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            foreach (AnimationState s in m_States.Values)
                if (s != state && s.enabled)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            m_Queue.Clear();
            state.enabled = true;
            return true;
        }

        public bool Play(string animation, AnimationPlayMode mode) { return Play(animation); }

        public AnimationState PlayQueued(string animation)
        {
            if (isPlaying)
                m_Queue.Add(animation);
            else
                Play(animation);
            return this[animation];
        }

        public void Rewind(string animation) { this[animation].time = 0f; }

        internal void Advance(float deltaTime)
        {
            if (!m_AutoPlayed && playAutomatically && clip != null)
                Play(clip);
            m_AutoPlayed = true;
            foreach (AnimationState s in m_States.Values)
                if (s.enabled)
                {
                    s.time += deltaTime * s.speed;
                    // Every enabled clip stops and rewinds at its end, so wrap modes such as Loop
                    // or PingPong are not honoured and a clip that loops in Unity still ends after
                    // its length.
                    if ((s.speed >= 0f && s.time >= s.length) || (s.speed < 0f && s.time <= 0f))
                    {
                        s.enabled = false;
                        s.time = 0f;
                    }
                }
            if (m_Queue.Count > 0 && !isPlaying)
            {
                string next = m_Queue[0];
                m_Queue.RemoveAt(0);
                this[next].enabled = true;
            }
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            var src = (Animation)source;
            m_States = new Dictionary<string, AnimationState>();
            foreach (var pair in src.m_States)
                m_States[pair.Key] = pair.Value.Copy();
            m_Queue = new List<string>(src.m_Queue);
        }
    }

    public sealed class AudioClip : Object
    {
        internal float m_Length = 1f; // a blank clip plays for a second
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_StartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return m_Playing && clip != null && (loop || Time.s_Time - m_StartTime < clip.m_Length / Math.Max(Math.Abs(pitch), 0.01f)); }
        }

        public void Play()
        {
            if (clip == null)
                return;
            Console.WriteLine("[audio] " + clip.name + " (" + gameObject.name + ")");
            m_Playing = true;
            m_StartTime = Time.s_Time;
        }

        public void Pause() { Halt("paused"); }
        public void Stop() { Halt("stopped"); }

        private void Halt(string how)
        {
            if (clip != null)
                Console.WriteLine("[audio] " + how + " " + clip.name + " (" + gameObject.name + ")");
            m_Playing = false;
        }
    }

    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;

        /// <summary>
        /// This stays true from Play until Stop, while Unity's turns false once a non-looping
        /// system has finished.
        /// </summary>
        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            Console.WriteLine("[particles] " + gameObject.name);
            m_Playing = true;
        }

        public void Stop() { m_Playing = false; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];

        // concatenates the meshes, each moved by its matrix
        public void CombineMeshes(CombineInstance[] combine)
        {
            // Only vertices and triangles are merged, because a Mesh here holds no normals, UVs or
            // sub-meshes.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null)
                    continue;
                int offset = verts.Count;
                foreach (Vector3 v in ci.mesh.vertices)
                    verts.Add(ci.transform.MultiplyPoint3x4(v));
                foreach (int t in ci.mesh.triangles)
                    tris.Add(t + offset);
            }
            vertices = verts.ToArray();
            triangles = tris.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get; set; }

        // like Unity, the first read gives this filter its own copy of the shared mesh
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null || m_Mesh != sharedMesh)
                {
                    m_Mesh = sharedMesh != null ? (Mesh)sharedMesh.Copy() : new Mesh();
                    sharedMesh = m_Mesh;
                }
                return m_Mesh;
            }
            set { m_Mesh = sharedMesh = value; }
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            m_Mesh = null;
        }
    }

    public sealed class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material m_Instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        // like Unity, the first read gives this renderer its own copy of the shared material
        public Material material
        {
            get
            {
                if (m_Instance == null || m_Instance != sharedMaterial)
                {
                    m_Instance = sharedMaterial != null ? (Material)sharedMaterial.Copy() : new Material();
                    sharedMaterial = m_Instance;
                }
                return m_Instance;
            }
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            m_Instance = null;
        }
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
        }

        /// <summary>
        /// The format and mipmap arguments are ignored, so pixels keep all four channels in any
        /// format, where Unity's Alpha8 or RGB24 textures drop channels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped, where Unity clamps or repeats them
            // according to the texture's wrap mode.
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
                m_Pixels[y * m_Width + x] = color;
        }

        public void Apply()
        {
        }

        // nothing is drawn, so the screen (or active RenderTexture) reads back as opaque black
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
        }

        // a real PNG (8 bit RGBA) of the pixels
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = m_Pixels[y * m_Width + x];
                    foreach (float f in new[] { c.r, c.g, c.b, c.a })
                        raw.WriteByte((byte)Math.Round(Mathf.Clamp01(f) * 255f));
                }
            }
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, m_Width);
            BigEndian(header, 4, m_Height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", zipped.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            BigEndian(b, 0, data.Length);
            for (int i = 0; i < 4; i++)
                b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BigEndian(b, 8 + data.Length, (int)~crc);
            s.Write(b, 0, b.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public byte[] bytes { get { return m_Bytes; } }
    }
}
