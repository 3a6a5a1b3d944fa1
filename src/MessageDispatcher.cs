/*
 * Keeps a list of observer GameObjects for each notification name and broadcasts a Message to them
 * by calling the same-named method through Unity's SendMessage. One shared instance is reached
 * through Instance, which creates it on first use. Observers register with AddObserver and leave
 * with RemoveObserver. Destroyed observers are dropped the next time their name is posted.
 */
using System.Collections;
using UnityEngine;

public class MessageDispatcher{

	private static MessageDispatcher instance;
	private readonly Hashtable messages = new Hashtable();

	public MessageDispatcher ()
	{
		// A second construction leaves the first instance as the shared one.
		if(null != instance)
			return;

		instance = this;
	}
	
	public static MessageDispatcher Instance
	{
		get
		{
			if(null == instance)
				new MessageDispatcher();
			return instance;
		}
	}
	
	
	// Register an object for a notification
	public void AddObserver(GameObject observer, string name)
	{
		AddObserver(observer, name, null);
	}

	public void AddObserver(GameObject observer, string name, GameObject sender)
	{		
		if(string.IsNullOrEmpty(name))
		{
			Debug.Log("Null name specified for notification in AddObserver.");
			return;
		}
		
		if(!messages.Contains(name))
			messages[name] = new ArrayList();
		
		ArrayList notifyList = (ArrayList)messages[name];
		// Duplicate registrations are ignored, so each observer gets a message once per post.
		if(!notifyList.Contains(observer))
			notifyList.Add(observer);
	}

	// Remove an object from receiving notification
	public void RemoveObserver(GameObject observer, string name)
	{
		ArrayList notifyList = (ArrayList)messages[name];
		if(null != notifyList)
		{
			if(notifyList.Contains(observer))
				notifyList.Remove(observer);
				
			// Emptied lists are removed, so a later post of that name reports that no list was
			// found.
			if(0 == notifyList.Count)
				messages.Remove(name);

			Debug.Log ("RemoveObserver");
			
		}
	}

	// Send a notification to all registered objects
	public void PostMessage(GameObject aSender, string aName)
	{
		PostMessage(aSender, aName, null);
	}
	
	public void PostMessage(GameObject aSender, string aName, Object aData)
	{
		PostMessage(new Message(aSender, aName, aData));
	}

	public void PostMessage(Message aMessage)
	{
		if(string.IsNullOrEmpty(aMessage.name))
		{
			Debug.Log("Null name sent to PostMessage.");
			return;
		}

		ArrayList notifyList = (ArrayList)messages[aMessage.name];
		if(null == notifyList)
		{
			Debug.Log("Notify list not found in PostMessage.");
			return;
		}

		ArrayList observersToRemove = new ArrayList();
		foreach(GameObject observer in notifyList)
		{
			// If the object has been deleted return to clean up list
			if(null == observer)
			{
				observersToRemove.Add(observer);
				continue;
			}
			
			observer.SendMessage(aMessage.name, aMessage, SendMessageOptions.DontRequireReceiver);
		}

		// Removal waits until after the loop because changing the ArrayList while enumerating it
		// throws.
		foreach(GameObject observer in observersToRemove)
			notifyList.Remove(observer);
	}
}
