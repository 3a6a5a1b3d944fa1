// The start's way of making the objects a scene holds: blank placeholder clips and textures, and
// game objects with the game's own components, set as a scene file would set them.
using System;
using UnityEngine;

namespace Play
{
    public static class Content
    {
        /// <summary>A blank placeholder clip of the given length.</summary>
        public static AudioClip Clip(string name, float length = 1f) { return new AudioClip(name, length); }

        /// <summary>A blank placeholder texture.</summary>
        public static Texture2D Tex(string name, int width = 64, int height = 64) { return new Texture2D(name, width, height); }

        public static GameObject Obj(string name, Transform parent = null, Vector3 position = default(Vector3))
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.parent = parent;
            go.transform.localPosition = position;
            return go;
        }

        public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
        {
            T c = go.AddComponent<T>();
            set?.Invoke(c);
            return c;
        }

        /// <summary>An object holding an AudioEvent that plays the given clips.</summary>
        public static AudioEvent Sound(string name, Transform parent, params AudioClip[] clips)
        {
            return Add<AudioEvent>(Obj(name, parent), e => e.directSoundClips = clips);
        }

        /// <summary>An AudioEvent prefab that plays once and cleans itself up.</summary>
        public static AudioEvent OneShot(string name, float length = 1f)
        {
            AudioEvent e = Sound(name, null, Clip(name, length));
            e.playOnAwake = true;
            e.oneShotSound = true;
            Host.MakePrefab(e.gameObject);
            return e;
        }

        public static GameObject Prefab(GameObject go) { return Host.MakePrefab(go); }

        /// <summary>A box that renders and collides, as level geometry.</summary>
        public static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size)
        {
            GameObject go = Obj(name, parent, position);
            Add<BoxCollider>(go, b => b.size = size);
            Add<MeshRenderer>(go);
            return go;
        }

        /// <summary>A trigger box on the Ignore Raycast layer.</summary>
        public static GameObject Trigger(string name, Transform parent, Vector3 position, Vector3 size)
        {
            GameObject go = Obj(name, parent, position);
            go.layer = 2;
            Add<BoxCollider>(go, b => { b.size = size; b.isTrigger = true; });
            return go;
        }

        public static GUISkin Skin(string name) { return new GUISkin { name = name }; }
    }
}
