/*
 * Places this networked object under ThrottleRenderer and mirrors the BoatRuder property into a
 * synchronized ruder value, logging each change. The receiver bound in Start is removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RemoteControl : NetworkBehaviour
{

	[SyncVar]
	private float ruderValue;

	private BProp bRuder;

	void Start()
	{
		transform.parent = WorldTool.FindGameObject("ThrottleRenderer").transform;
		transform.localPosition = new Vector3(0f, 0f, 0f);
		bRuder = BProp.Use("BoatRuder");
		bRuder.ConnectReceiver(BindRuder);
	}

	void OnDestroy()
	{
		bRuder.DisconnectReceiver(BindRuder);
	}

	private void BindRuder(BProp data)
	{
		if (ruderValue != data.asFloat)
		{
			Debug.Log(data.asFloat);
			ruderValue = data.asFloat;
		}
	}
}
