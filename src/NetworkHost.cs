/*
 * Network manager that starts as host in Start and logs each client connection's address and id
 * after the base handling.
 */
using UnityEngine;
using UnityEngine.Networking;


public class NetworkHost : NetworkManager
{
	private NetworkManager netman;

	private void Start()
	{
		StartHost();
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		base.OnClientConnect(conn);
		Debug.Log("OnClientConnect: " + conn.address + " " + conn.connectionId);
	}
}
