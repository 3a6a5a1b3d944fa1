/*
 * Gives the whole program one shared StreamEvents object through which scene-bundle streaming
 * reports its progress. StreamAdditiveSceneManager raises StreamStarted and StreamFinished through
 * OnStreamStarted and OnStreamFinished, and every subscriber gets the affected bundle in the event
 * arguments.
 */
using UnityEngine;

namespace AdditiveSceneStreaming
{
	public sealed class StreamEventsSingleton
	{
		/// <summary>
		/// The private constructor keeps callers from creating this wrapper; only its static field
		/// is meant to be used.
		/// </summary>
		StreamEventsSingleton()
		{
		}
		
		/// <summary>
		/// A static readonly field is set once when the type initializes, so every caller shares
		/// the same StreamEvents object and the same subscriber lists.
		/// </summary>
		public static readonly StreamEvents Instance = new StreamEvents();
	}

	public class EventArgs
	{
		public EventArgs()
		{
		}
	}

	public class StreamFinishedEventArgs : EventArgs
	{
		public readonly StaticSceneBundle.SceneBundle sceneBundle;
		
		public StreamFinishedEventArgs(StaticSceneBundle.SceneBundle _sceneBundle)
		{
			sceneBundle = _sceneBundle;
		}
	}
	
	public class StreamStartedEventArgs : EventArgs
	{
		public readonly StaticSceneBundle.SceneBundle sceneBundle;
		
		public StreamStartedEventArgs(StaticSceneBundle.SceneBundle _sceneBundle)
		{
			sceneBundle = _sceneBundle;
		}
	}

	public class StreamEvents 
	{
		public delegate void StreamFinishedEventHandler(object source, StreamFinishedEventArgs e);
		public delegate void StreamStartedEventHandler (object source, StreamStartedEventArgs  e);

		public event StreamFinishedEventHandler StreamFinished;
		public event StreamStartedEventHandler StreamStarted;
		
		public virtual void OnStreamFinished(StreamFinishedEventArgs e)
		{
			// Checks for subscribers first, because invoking an event that has none throws a
			// NullReferenceException.
			if (StreamFinished != null)
			   StreamFinished(this, e);
		}
		
		public virtual void OnStreamStarted(StreamStartedEventArgs e)
		{
			if (StreamStarted != null)
			   StreamStarted(this, e);	
		}
	}
}
