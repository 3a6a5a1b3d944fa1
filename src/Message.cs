/*
 * Holds one notification: its sender, a name that the dispatcher uses as the method name to call,
 * and optional data; sender and data cannot change after construction.
 */
using UnityEngine;

public class Message {
	private readonly GameObject sender;
	
	public string name;
	private readonly Object data;

	public Message(GameObject aSender, string aName)
	{
		sender = aSender;
		name = aName;
		data = null;
	}

	public Message (GameObject aSender, string aName, Object aData)
	{
		sender = aSender;
		name = aName;
		data = aData;
	}

	public Object Data {
		get { return data; }
	}

	public GameObject Sender {
		get { return sender; }
	}
}
