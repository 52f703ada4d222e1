// Plain stand-in for the Unity engine (UnityEngine): only the members the plugin uses, with the
// simplest behaviour that lets its calls do their job. Not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private readonly int instanceId = ++nextId;
        public string name;
        public int GetInstanceID() => instanceId;
        /// <summary>
        /// This is true for any non-null reference, while the engine's check is also false for a
        /// destroyed object. Remove here does not mark a component as destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public GameObject(string name = "GameObject") { this.name = name; }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>As the engine does, the new component's Awake runs before this returns.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            SendTo(c, "Awake");
            return c;
        }

        /// <summary>Calls the named method on each component that has one.</summary>
        public void SendMessage(string methodName)
        {
            // Nothing happens when no component has the method, while the engine by default logs
            // an error for a message with no receiver.
            foreach (Component c in components.ToArray()) SendTo(c, methodName);
        }

        private static void SendTo(Component c, string methodName)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(c, null); return; }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>Takes this component off its object, as Object.Destroy does in the engine.</summary>
        internal void Remove() => gameObject.components.Remove(this);
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    /// <summary>The host part sets both as its frames advance.</summary>
    public static class Time
    {
        public static float time;
        public static float fixedDeltaTime = 0.02f;
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Whether this machine is the server; the host part sets it.</summary>
    public static class NetworkServer
    {
        public static bool active;
    }

    public struct NetworkInstanceId
    {
        public readonly uint Value;
        public NetworkInstanceId(uint value) { Value = value; }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override bool Equals(object o) => o is NetworkInstanceId other && other.Value == Value;
        public override int GetHashCode() => (int)Value;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private static uint nextNetId;
        public readonly NetworkInstanceId netId = new NetworkInstanceId(++nextNetId);
    }

    public class NetworkWriter
    {
        private readonly System.IO.MemoryStream stream = new System.IO.MemoryStream();
        private readonly System.IO.BinaryWriter writer;
        public NetworkWriter() { writer = new System.IO.BinaryWriter(stream); }
        public void Write(NetworkInstanceId value) => writer.Write(value.Value);
        public void Write(string value) => writer.Write(value);
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        private readonly System.IO.BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new System.IO.BinaryReader(new System.IO.MemoryStream(buffer)); }
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());
        public string ReadString() => reader.ReadString();
    }
}
