// Stand-in for UnityEngine.Networking (UNet, not the real engine): always the server with authority; writer/reader round-trip bytes.
using System.IO;

namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        public static bool active => true;
        /// <summary>
        /// Spawn does nothing here, whereas UNet's Spawn registers the object and replicates it to
        /// clients.
        /// </summary>
        public static void Spawn(GameObject go) { }
    }

    public partial class NetworkBehaviour : MonoBehaviour
    {
        public bool hasAuthority => true;
        public bool isServer => true;
    }

    public partial class NetworkIdentity : MonoBehaviour
    {
        public bool hasAuthority => true;
        public bool isServer => true;
    }

    public partial class NetworkWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(ms); }
        public byte[] ToArray() { w.Flush(); return ms.ToArray(); }
        public void Write(bool v) => w.Write(v);
        public void Write(int v) => w.Write(v);
    }

    public partial class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public bool ReadBoolean() => r.ReadBoolean();
        public int ReadInt32() => r.ReadInt32();
    }
}
