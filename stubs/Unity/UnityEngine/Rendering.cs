// Stand-in for the Unity engine, written for this project: rendering, camera, animation,
// particles and physics as values kept; nothing is drawn, animated or simulated; a ray cast hits
// box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal Texture() { }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        /// <summary>
        /// Always an empty rectangle here; in Unity it is the sprite's area on its texture, in
        /// pixels.
        /// </summary>
        public Rect rect => new Rect(0f, 0f, 0f, 0f);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        internal Shader() { }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        internal Material() { }

        public Material(Material source)
        {
            m_Name = source.m_Name;
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
        }

        public Color color
        {
            get { return GetColor(Shader.PropertyToID("_Color")); }
            set { SetColor(Shader.PropertyToID("_Color"), value); }
        }

        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
        public float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out float v) ? v : 0f;
        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out Color c) ? c : Color.white;

        internal override Object CloneAsset()
        {
            Material m = (Material)base.CloneAsset();
            m.m_Floats = new Dictionary<int, float>(m_Floats);
            m.m_Colors = new Dictionary<int, Color>(m_Colors);
            return m;
        }
    }

    public class Renderer : Component
    {
        Material m_SharedMaterial;
        [NonSerialized] Material m_Instance;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Instance = null; }
        }

        // Like the engine: the first read makes this renderer's own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material { m_Name = "Default-Material" };
                    m_Instance.m_Name = (m_SharedMaterial != null ? m_SharedMaterial.m_Name : "Default-Material") + " (Instance)";
                    m_SharedMaterial = m_Instance;
                }
                return m_Instance;
            }
            set { m_SharedMaterial = value; m_Instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Projector : Behaviour { }

    public enum DepthTextureMode { None = 0, Depth = 1 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public DepthTextureMode depthTextureMode { get; set; }

        // the enabled camera on an active object tagged MainCamera
        public static Camera main
        {
            get
            {
                foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    foreach (Camera c in g.GetComponents<Camera>())
                        if (c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Read-only and taken from the whole screen here; in Unity, aspect can also be set and
        /// follows the camera's viewport rectangle.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        float HalfHeightAt(float distance) =>
            orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = HalfHeightAt(p.z);
            float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f;
            Vector3 local = new Vector3(nx * h * aspect, ny * h, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float h = HalfHeightAt(local.z);
            if (Math.Abs(h) < 1e-6f) return new Vector3(Screen.width / 2f, Screen.height / 2f, local.z);
            float nx = local.x / (h * aspect), ny = local.y / h;
            return new Vector3((nx + 1f) / 2f * Screen.width, (ny + 1f) / 2f * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic)
                return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
            Vector3 far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1f));
            // The perspective ray starts at the camera's own position here, while Unity's starts
            // on the near clip plane; both point through the screen point.
            return new Ray(transform.position, far - transform.position);
        }
    }

    public sealed class AnimationClip : Object
    {
        internal List<AnimationEvent> m_Events = new List<AnimationEvent>();

        /// <summary>Here the time of the clip's last event.</summary>
        public float length { get; internal set; }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
            if (evt.time > length) length = evt.time;
        }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    /// <summary>
    /// The legacy Animation component: it plays its clip once from the first frame its GameObject
    /// runs, and when the clip's time passes an event it calls that method on the scripts of its
    /// GameObject (an animation event). Nothing moves.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        internal float m_Time;
        internal bool m_Done;

        public AnimationClip clip { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public bool IsName(string name) => name == m_Name;
    }

    // Parameters are kept; there is no state machine: the state is always "Idle".
    public sealed class Animator : Behaviour
    {
        Dictionary<int, object> m_Params = new Dictionary<int, object>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController { m_Name = "blank", m_Blank = true };

        /// <summary>
        /// Ids come from the same counter as Shader.PropertyToID, prefixed so they never collide
        /// with a shader property name; Unity hashes the string instead, so its values differ from
        /// these.
        /// </summary>
        public static int StringToHash(string name) => Shader.PropertyToID("anim:" + name);

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Params[id] = true;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Params[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Params[id] = value;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Name = "Idle" };
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve rateOverTime
            {
                get { return m_System.m_RateOverTime; }
                set { m_System.m_RateOverTime = value; }
            }
        }

        MinMaxCurve m_RateOverTime = 10f;
        bool m_Playing;
        public EmissionModule emission => new EmissionModule(this);
        /// <summary>
        /// Stays true until Stop is called, since nothing is simulated; in Unity, a system that
        /// does not loop stops playing once its duration and particles run out.
        /// </summary>
        public bool isPlaying => m_Playing;

        // the children's systems go along unless withChildren is false
        public void Play() => Play(true);
        public void Play(bool withChildren) => SetPlaying(true, withChildren);
        public void Stop(bool withChildren) => SetPlaying(false, withChildren);

        void SetPlaying(bool playing, bool withChildren)
        {
            if (!withChildren) { m_Playing = playing; return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_Playing = playing;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // not computed here: a ray cast on one collider hits nothing (Physics.Raycast is)
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest enabled box collider of an active object that the ray enters within
        /// maxDistance; as in the engine, a collider that holds the ray's origin is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            // Only box colliders are searched; Unity's Physics.Raycast tests every collider type
            // and skips layers left out of the default layer mask.
            foreach (Object found in EngineLoop.FindObjects(typeof(BoxCollider)))
            {
                BoxCollider box = (BoxCollider)found;
                if (!box.enabled || box.gameObject.isBlank) continue;
                // the ray in the box's own axes and scale, where one step of d is one world unit
                Vector3 o = box.transform.InverseTransformPoint(ray.origin) - box.center;
                Vector3 d = box.transform.InverseTransformPoint(ray.origin + ray.direction) - box.transform.InverseTransformPoint(ray.origin);
                float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { box.size.x / 2f, box.size.y / 2f, box.size.z / 2f };
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ds[i]) < 1e-9f)
                    {
                        if (Math.Abs(os[i]) > half[i]) exit = float.NegativeInfinity;
                        continue;
                    }
                    float a = (-half[i] - os[i]) / ds[i], b = (half[i] - os[i]) / ds[i];
                    enter = Math.Max(enter, Math.Min(a, b));
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                if (enter > 0f && enter <= exit && enter <= maxDistance && (hitInfo.collider == null || enter < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = box, distance = enter, point = ray.GetPoint(enter) };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
