// Stand-in for the Unity engine, which can't be had here: GameObjects, components, renderers and
// materials as plain objects, messages such as Awake sent as Unity sends them, and an asset bundle
// read from a plain-text placeholder that names its GameObjects and their components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";

        // As in Unity, destroying a component sends it OnDestroy and takes it off its GameObject.
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.SendMessage("OnDestroy");
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        // A component's Awake runs once: when it is added to an active GameObject, or when
        // SetActive(true) first makes its GameObject active.
        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (var component in components.ToArray())
            {
                component.Wake();
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            component.Wake();
            return component;
        }
    }

    public class Component : Object
    {
        private bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // The components of this GameObject and of all below it, inactive ones only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return transform.ComponentsBelow<T>(includeInactive).ToArray();
        }

        internal void Wake()
        {
            if (!awake && gameObject.activeSelf)
            {
                awake = true;
                SendMessage("Awake");
            }
        }

        internal void SendMessage(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // The direct child of that name, else null.
        public Transform Find(string name)
        {
            return children.Find(x => x.gameObject.name == name);
        }

        internal IEnumerable<T> ComponentsBelow<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf)
            {
                return Enumerable.Empty<T>();
            }
            return gameObject.components.OfType<T>().Concat(children.SelectMany(x => x.ComponentsBelow<T>(includeInactive)));
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
        // Each renderer holds a material of its own.
        public Material material { get; set; }
    }

    public class Shader : Object
    {
        public Shader(string name)
        {
            this.name = name;
        }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    // A plain store of named properties; its shader is kept apart from them.
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Texture GetTexture(string name)
        {
            return properties.TryGetValue(name, out var value) ? value as Texture : null;
        }

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        public float GetFloat(string name)
        {
            return properties.TryGetValue(name, out var value) ? (float)value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            properties[name] = value;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var property in mat.properties)
            {
                properties[property.Key] = property.Value;
            }
        }
    }

    // The bundle's placeholder: a line for each GameObject, its path in the bundle (a prefab's own
    // path, or that path followed by /child/...), then the full type names of its components.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var shader = new Shader("Standard");
            var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                var end = words[0].IndexOf(".prefab") + ".prefab".Length;
                var path = words[0].Substring(0, end);
                if (!bundle.prefabs.TryGetValue(path, out var prefab))
                {
                    prefab = new GameObject(Path.GetFileNameWithoutExtension(path));
                    bundle.prefabs.Add(path, prefab);
                }
                var transform = prefab.transform;
                foreach (var child in words[0].Substring(end).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var next = transform.Find(child);
                    if (next == null)
                    {
                        next = new GameObject(child).transform;
                        next.parent = transform;
                    }
                    transform = next;
                }
                foreach (var typeName in words.Skip(1))
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(typeName)).First(x => x != null);
                    if (transform.gameObject.AddComponent(type) is Renderer renderer)
                    {
                        renderer.material = new Material(shader) { mainTexture = new Texture { name = prefab.name + words[0].Substring(end) } };
                    }
                }
            }
            return bundle;
        }

        // The prefab at exactly that path, else null.
        public T LoadAsset<T>(string name) where T : Object
        {
            return prefabs.TryGetValue(name, out var prefab) ? prefab as T : null;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }
}
