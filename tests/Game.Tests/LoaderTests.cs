/*
 * Drives the loader scene and the message dispatcher through the shared TestHost helpers. The
 * loader tests start the game, advance simulated time and assert on GUI items, named GameObjects,
 * audio volume and stored settings. The dispatcher and resize tests post messages directly and
 * then read the receivers' fields.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoaderTests : TestHost
    {
        [Fact]
        public void LoaderStreamsTheBundleThenAClickInTheCentreFadesIntoTheIntro()
        {
            StartGame();
            Wait(0.5f);
            Assert.True(OnScreen("0.0.1"));
            Assert.True(OnScreen("icon_sound_on"));
            Assert.True(OnScreen("icon_fullscreen_off"));
            Assert.Contains(GUI.Screen, i => i.Kind == "textarea" && i.Text.StartsWith("Move with"));
            Assert.False(GameObject.Find("Loader Click To Start"));
            // This is read while the bundle is still streaming. An x scale strictly between 0.01
            // and 0.99 shows the bar is only partway, and it must be exactly 1 once the start
            // prompt exists.
            float early = GameObject.Find("Loader Progress Bar").transform.localScale.x;
            Assert.InRange(early, 0.01f, 0.99f);

            RunUntil(() => GameObject.Find("Loader Click To Start"), 5, "the centre to switch on");
            Assert.Equal(1f, GameObject.Find("Loader Progress Bar").transform.localScale.x);

            GUI.ClickAt(512, 384);
            Wait(0.5f);
            Assert.True(OnScreen("Initializing Chapter"));
            // Half a second after the click the listener volume must already be below 1, while the
            // Intro is still loading.
            Assert.True(AudioListener.volume < 1f);
            RunUntil(() => Application.loadedLevelName == "Intro", 2, "the Intro to load");
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SoundAndFullscreenIconsToggleTheirSettings()
        {
            StartGame();
            GUI.Click("icon_sound_on");
            // After two steps, muting must set the listener volume to 0, swap the icon to its off
            // form and store 1 under AudioMuted.
            Host.Step(); Host.Step();
            Assert.True(UserManager.instance.AudioMuted);
            Assert.Equal(0f, AudioListener.volume);
            Assert.True(OnScreen("icon_sound_off"));
            Assert.Equal(1, PlayerPrefs.GetInt("AudioMuted", 0));

            GUI.Click("icon_fullscreen_off");
            Host.Step(); Host.Step();
            Assert.True(Screen.fullScreen);
            Assert.True(OnScreen("icon_fullscreen_on"));

            GUI.Click("icon_fullscreen_on");
            Host.Step(); Host.Step();
            Assert.False(Screen.fullScreen);
            Assert.Equal(1920, Screen.width);
        }

        [Fact]
        public void AnAbsoluteBundleUrlIsDownloadedAsItIs()
        {
            string url = StaticSceneBundle.mainScene.url;
            StaticSceneBundle.mainScene.url = "file://" + System.IO.Path.Combine(System.AppContext.BaseDirectory, url);
            try
            {
                StartGame();
                RunUntil(() => GameObject.Find("Loader Click To Start"), 5, "the centre to switch on");
                Assert.Empty(Host.Errors);
            }
            finally { StaticSceneBundle.mainScene.url = url; }
        }

        class Observer : MonoBehaviour
        {
            public int count;
            public Message last;
            void OnPing(Message m) { count++; last = m; }
        }

        [Fact]
        public void DispatcherDeliversOncePerObserverAndDropsDestroyedOnes()
        {
            var go = new GameObject("observer");
            var o = go.AddComponent<Observer>();
            var sender = new GameObject("sender");
            MessageDispatcher.Instance.AddObserver(go, "OnPing");
            // The same object is registered twice for OnPing, yet the count of 1 below requires a
            // single delivery.
            MessageDispatcher.Instance.AddObserver(go, "OnPing");
            MessageDispatcher.Instance.PostMessage(sender, "OnPing");
            Assert.Equal(1, o.count);
            Assert.Same(sender, o.last.Sender);

            // Once the object is destroyed and a step has run, a second post must not reach it, so
            // the count stays 1.
            Object.Destroy(go);
            Host.Step();
            MessageDispatcher.Instance.PostMessage(sender, "OnPing");
            Assert.Equal(1, o.count);

            // Removing the only observer must leave OnPing without a notify list, which the logged
            // message below confirms.
            MessageDispatcher.Instance.RemoveObserver(go, "OnPing");
            MessageDispatcher.Instance.PostMessage(sender, "OnPing");
            Assert.Contains("Notify list not found in PostMessage.", Output.ToString());
        }

        [Fact]
        public void ResizeScalesEachAxisFromTheOriginalScale()
        {
            var bar = new GameObject("bar");
            bar.transform.localScale = new Vector3(2, 3, 1);
            bar.AddComponent<ResizeChildrenOnMessage>();
            // Resizing x by 0.5 and then by 0.25 must leave x at 2 × 0.25 = 0.5, not at 2 × 0.5 ×
            // 0.25 = 0.25, so each factor applies to the original scale; y stays 3.
            MessageDispatcher.Instance.PostMessage(new Message(bar, "OnResize", new ResizeData(new Vector3(0.5f, 1, 1))));
            MessageDispatcher.Instance.PostMessage(new Message(bar, "OnResize", new ResizeData(new Vector3(0.25f, 1, 1))));
            Assert.Equal(new Vector3(0.5f, 3, 1), bar.transform.localScale);
        }
    }
}
