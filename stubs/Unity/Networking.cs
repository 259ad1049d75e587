// Stand-in for UnityEngine.Networking: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public uint Value;
        public NetworkInstanceId(uint value) { Value = value; }
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public bool Equals(NetworkInstanceId o) => o.Value == Value;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.Value == Value;
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }


    [DisallowMultipleComponent]
    public class NetworkIdentity : Behaviour
    {
        static uint next;
        internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        readonly NetworkInstanceId id;
        /// <summary>
        /// Ids are given out on construction, counting up from 1, unlike UNet, where an object gets
        /// its id only when it is spawned.
        /// </summary>
        public NetworkIdentity() { id = new NetworkInstanceId(++next); spawned[id.Value] = this; }
        public NetworkInstanceId netId => id;
        /// <summary>
        /// This is fixed true here, unlike UNet, where it depends on which client owns the object.
        /// </summary>
        public bool hasAuthority => true;
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => true;
        internal static GameObject Find(NetworkInstanceId i) => spawned.TryGetValue(i.Value, out var n) && n ? n.gameObject : null;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity;
        public NetworkIdentity networkIdentity => identity ? identity : identity = GetComponent<NetworkIdentity>();
        public bool hasAuthority => true;
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => true;
        public NetworkInstanceId netId => networkIdentity ? networkIdentity.netId : default;
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public static class NetworkServer
    {
        /// <summary>
        /// This starts true here, while in UNet it stays false until a server is started.
        /// </summary>
        public static bool active = true;
        public static void Spawn(GameObject obj) { if (obj && !obj.GetComponent<NetworkIdentity>()) obj.AddComponent<NetworkIdentity>(); }
        public static GameObject FindLocalObject(NetworkInstanceId id) => NetworkIdentity.Find(id);
    }
    public static class NetworkClient { public static bool active = true; }
    public static class ClientScene { public static GameObject FindLocalObject(NetworkInstanceId id) => NetworkIdentity.Find(id); }

    public class NetworkWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(ms, Encoding.UTF8); }
        public byte[] ToArray() { w.Flush(); return ms.ToArray(); }
        public void Write(byte v) => w.Write(v);
        public void Write(bool v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(uint v) => w.Write(v);
        public void Write(float v) => w.Write(v);
        /// <summary>
        /// A leading flag keeps null as null through a round trip here, while UNet writes a zero
        /// length and reads it back as an empty string.
        /// </summary>
        public void Write(string v) { w.Write(v != null); if (v != null) w.Write(v); }
        public void Write(Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
        public void Write(NetworkInstanceId id) => w.Write(id.Value);
        public void Write(GameObject go) { var n = go ? go.GetComponent<NetworkIdentity>() : null; w.Write(n ? n.netId.Value : 0u); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) { r = new BinaryReader(new MemoryStream(data), Encoding.UTF8); }
        public NetworkReader(NetworkWriter w) : this(w.ToArray()) { }
        public byte ReadByte() => r.ReadByte();
        public bool ReadBoolean() => r.ReadBoolean();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public float ReadSingle() => r.ReadSingle();
        public string ReadString() => r.ReadBoolean() ? r.ReadString() : null;
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(r.ReadUInt32());
        public GameObject ReadGameObject() => NetworkIdentity.Find(ReadNetworkId());
    }

    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)] public class ClientAttribute : Attribute { }
}
