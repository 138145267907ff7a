// Stand-in for Unity's renderers, materials, shaders, sprites, textures, particle systems and
// cameras. Nothing is drawn: renderers and particles are plain state; cameras do the real
// screen-to-world geometry (perspective or orthographic) that input and raycasts rest on.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name yields a shader here, created on first request and reused after that; Unity
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; m_Floats = new Dictionary<string, float>(source.m_Floats); }
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float v) ? v : 0f; }
    }

    public class Renderer : Component
    {
        Material[] m_Shared = new Material[0];
        Material[] m_Instances;

        public bool enabled = true;
        public int sortingOrder;

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Shared.Clone(); }
            set { m_Shared = (Material[])value.Clone(); m_Instances = null; }
        }

        /// <summary>As in Unity, reading gives this renderer's own copies, named "&lt;name&gt; (Instance)".</summary>
        public Material[] materials
        {
            get
            {
                if (m_Instances == null)
                {
                    m_Instances = new Material[m_Shared.Length];
                    for (int i = 0; i < m_Shared.Length; i++)
                        m_Instances[i] = m_Shared[i] == null ? null : new Material(m_Shared[i]) { name = m_Shared[i].name + " (Instance)" };
                }
                return (Material[])m_Instances.Clone();
            }
            set { m_Shared = (Material[])value.Clone(); m_Instances = (Material[])value.Clone(); }
        }

        public Material material { get { Material[] m = materials; return m.Length > 0 ? m[0] : null; } set { materials = new[] { value }; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG's header.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the PNG signature letters are checked and no pixels are decoded; JPG data gives
            // false here, though Unity also loads JPG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

        /// <summary>
        /// The pivot argument is ignored, so bounds always centre on the origin; Unity offsets a
        /// sprite's bounds by its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return texture == null ? null : new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem m_System;
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
        }

        public float m_Duration = 5f;
        public bool isPlaying { get; private set; }
        /// <summary>How many particles were emitted, by Emit or per Play.</summary>
        public int emitted { get; private set; }

        public MainModule main { get { return new MainModule { m_System = this }; } }

        public void Play() { isPlaying = true; emitted++; }
        public void Stop() { isPlaying = false; }
        public void Emit(int count) { emitted += count; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        Vector3 ViewPoint(Vector3 screen, float depth)
        {
            float nx = 2f * screen.x / Screen.width - 1f, ny = 2f * screen.y / Screen.height - 1f;
            float halfHeight = orthographic ? orthographicSize : depth * Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3(nx * halfHeight * aspect, ny * halfHeight, depth);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            if (orthographic)
                return new Ray(t.position + t.rotation * ViewPoint(position, 0f), t.forward);
            // Perspective rays start at the camera position here; Unity starts them on the near
            // clip plane.
            return new Ray(t.position, t.rotation * ViewPoint(position, 1f));
        }

        /// <summary>The point at the screen position, position.z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * ViewPoint(position, position.z);
        }
    }
}
