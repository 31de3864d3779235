/*
 * Network manager that connects as a client in Start and logs the connection's address and id
 * after the base handling.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkRemote : NetworkManager
{
	private NetworkManager netman;

	private void Start()
	{
		StartClient();
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		base.OnClientConnect(conn);
		Debug.Log("OnClientConnect: " + conn.address + " " + conn.connectionId);
	}

}
