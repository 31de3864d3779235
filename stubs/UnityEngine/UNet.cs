// Stand-in for Unity's UNET high-level API (UnityEngine.Networking: NetworkManager, NetworkBehaviour, NetworkConnection, SyncVar):
// no sockets; StartHost/StartClient call the game's OnClientConnect at once with a connection on this machine.
using System;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;
		public string address;
	}

	public class NetworkClient { }

	public class NetworkManager : MonoBehaviour
	{
		public virtual NetworkClient StartHost() => Connect("localServer");

		public NetworkClient StartClient() => Connect("localhost");

		NetworkClient Connect(string address)
		{
			OnClientConnect(new NetworkConnection { connectionId = 0, address = address });
			return new NetworkClient();
		}

		public virtual void OnClientConnect(NetworkConnection conn) { }
	}

	public class NetworkBehaviour : MonoBehaviour { }

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute { }
}
