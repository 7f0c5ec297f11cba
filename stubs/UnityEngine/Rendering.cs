// Stand-in for Unity's rendering (UnityEngine): renderers, materials, textures, camera projection, screen, particles, gizmos; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds renderer, material and texture state in fields so game code reads back what it set,
    /// and projects world points through the camera transform and field of view onto a fixed
    /// screen.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3
    }

    public class Renderer : Component
    {
        private bool _Enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] private bool _Instanced;

        public bool enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public bool isVisible
        {
            // Checks only the enabled and active state, unlike Unity, where this is true only
            // while some camera sees the renderer.
            get { return _Enabled && gameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                if (sharedMaterials.Length == 0)
                {
                    sharedMaterials = new Material[1];
                }
                sharedMaterials[0] = value;
            }
        }

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (!_Instanced)
                {
                    _Instanced = true;
                    sharedMaterials = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                }
                return (Material[])sharedMaterials.Clone();
            }
            set
            {
                _Instanced = true;
                sharedMaterials = (Material[])value.Clone();
            }
        }

        public Bounds bounds
        {
            // Ignores any mesh, unlike Unity, whose bounds enclose the rendered mesh.
            get { return Collider.BoxBounds(transform, Vector3.zero, Vector3.one); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Always returns a new shader, even for an unknown name, where Unity returns null.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        private readonly Dictionary<string, object> _Properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            _Properties = new Dictionary<string, object>(source._Properties);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string propertyName, Color color) { _Properties[propertyName] = color; }
        public Color GetColor(string propertyName) { object v; return _Properties.TryGetValue(propertyName, out v) ? (Color)v : Color.white; }
        public void SetFloat(string propertyName, float value) { _Properties[propertyName] = value; }
    }

    public class Texture : Object
    {
        internal int _Width = 1;
        internal int _Height = 1;

        public virtual int width { get { return _Width; } set { _Width = value; } }
        public virtual int height { get { return _Height; } set { _Height = value; } }
    }

    public class Texture2D : Texture
    {
        private static Texture2D _White;

        public Texture2D(int width, int height)
        {
            _Width = width;
            _Height = height;
        }

        public static Texture2D whiteTexture
        {
            get { return _White ?? (_White = new Texture2D(4, 4) { name = "UnityWhite" }); }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size, unlike Unity, which reports the current window or display size.
        /// </summary>
        public static int width { get { return 1136; } }
        public static int height { get { return 640; } }
    }

    public static class RenderSettings
    {
        public static Color fogColor = Color.gray;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine._Objects)
                {
                    Camera c = go.CompareTag("MainCamera") && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        private float HalfHeight(float z)
        {
            return z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f)
            {
                return new Vector3(Screen.width / 2f, Screen.height / 2f, local.z);
            }
            return new Vector3((local.x / (h * aspect) + 1f) * 0.5f * Screen.width, (local.y / h + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
