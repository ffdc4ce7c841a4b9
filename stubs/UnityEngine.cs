/*
 * Stand-in for the Unity engine (not Unity's code): objects, components, transforms and the
 * MonoBehaviour life cycle, as far as the game's scripts call them. The frame loop lives in Host.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal virtual bool IsDestroyed => destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDestroyed;
            bool bNull = b is null || b.IsDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o == null);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsDestroyed;

        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent = null) => Host.Clone(original, parent);

        /// <summary>
        /// Accepts only a GameObject, unlike Unity's Destroy, which also takes components and
        /// assets and an optional delay.
        /// </summary>
        public static void Destroy(GameObject obj) => Host.DestroyTree(obj);

        public static void DestroyObject(GameObject obj) => Destroy(obj);

        // The host starts one scene per run, so nothing is unloaded that this would keep.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        /// <summary>
        /// A plain field that accepts any string, unlike Unity, where assigning a tag that is not
        /// defined in the project throws.
        /// </summary>
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform to
            // objects created this way.
            transform = new RectTransform();
            Attach(transform);
            Host.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        internal bool InScene => !transform.root.gameObject.isPrefab && !destroyed;

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            Host.components.Add(c);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelf = value;
            Host.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            Host.WakeIfReady(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                T found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public bool CompareTag(string otherTag) => tag == otherTag;

        public void SendMessage(string methodName, object value = null)
        {
            Host.Send(this, methodName, value);
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only, while Unity also reads a name containing a slash as a
            // path through the hierarchy.
            foreach (var go in Host.objects.ToArray())
            {
                if (go.name == name && go.InScene && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal override bool IsDestroyed => destroyed || gameObject is null || gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string otherTag) => gameObject.CompareTag(otherTag);

        internal Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            owner.Attach(copy);
            return copy;
        }

        // Gives a copy made by Instantiate its own mutable state.
        internal virtual void OnCloned()
        {
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so switching it calls no OnEnable or OnDisable, unlike Unity's enabled
        /// property on a MonoBehaviour.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal override void OnCloned()
        {
            awoken = false;
            started = false;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(co);
            Host.Step(co);
            return co;
        }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeTime;
        internal int resumeFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root => parentTransform is null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition); }
            set { localPosition = parentTransform is null ? value : Vector3.Unscale(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale); }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            bool was = gameObject.activeInHierarchy;
            Attach(newParent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            Host.ActiveChanged(gameObject, was);
        }

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public int GetSiblingIndex() => parentTransform is null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform is null)
            {
                return;
            }
            var siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void Translate(Vector3 translation) => position += rotation * translation;
    }

    public class RectTransform : Transform
    {
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal bool Overlaps(BoxCollider2D other)
        {
            Vector2 a = (Vector2)transform.position + offset;
            Vector2 b = (Vector2)other.transform.position + other.offset;
            // Compares axis-aligned boxes built from size and offset alone and ignores the
            // transform's scale and rotation, which Unity applies to a BoxCollider2D.
            return Mathf.Abs(a.x - b.x) * 2 < size.x + other.size.x && Mathf.Abs(a.y - b.y) * 2 < size.y + other.size.y;
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        internal float playTime = -1;

        public void Stop() => playTime = -1;

        public void PlayDelayed(float delay) => playTime = Time.unscaledTime + delay;

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => Report("Sound", oneShot, volume * volumeScale);

        // One console line per sound or music start.
        internal static void Report(string kind, AudioClip played, float playedVolume) =>
            Host.Print(kind + ": " + played?.name + " volume " + playedVolume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
    }

    public class Animator : Behaviour
    {
        public string lastTrigger;
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        internal override void OnCloned() => bools = new Dictionary<string, bool>(bools);

        public void SetTrigger(string name) => lastTrigger = name;
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print(message?.ToString());
    }

    public enum SystemLanguage
    {
        English,
        Korean,
        Unknown,
    }

    public static class Application
    {
        public static SystemLanguage systemLanguage
        {
            get
            {
                string code = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // Reads the current culture and knows only Korean and English, giving Unknown for
                // every other code, while Unity's SystemLanguage reports the device language and
                // names many more languages.
                return code == "ko" ? SystemLanguage.Korean : code == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Comes from an environment variable or the working directory, not the per-application
        /// folder that Unity returns.
        /// </summary>
        public static string persistentDataPath => Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Environment.CurrentDirectory;

        public static void Quit() => Host.quit = true;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Host.sceneName };
    }
}
