/*
 * Tests of the access gates and of the web-player mode: WebPlayer starts UserDataServer.Server on
 * a free loopback port and sets the page address so the game runs as a web player talking to it,
 * and Dispose shuts it down again. IntoTheHub clicks through the loader and skips the intro to a
 * running hub. The tests then walk the player onto access checks and assert on the restriction
 * screen, the external page calls, the request log the server keeps and the progress it hands
 * back. The last test calls UserManager's private callbacks by reflection to check how server
 * answers are parsed.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The purchase gate and the web-player mode, with the game's web server stand-in on this machine.</summary>
    public class GateTests : TestHost
    {
        /// <summary>
        /// Set only by WebPlayer, so it stays null in tests without a server; Dispose allows for
        /// that.
        /// </summary>
        UserDataServer.Server server;

        /// <summary>Starts the server stand-in on a free loopback port and makes the player a web player on its page.</summary>
        void WebPlayer(string session = "test")
        {
            // Port 0 lets the system choose a free port; the probe is stopped so the server can
            // bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new UserDataServer.Server(port, TextWriter.Null);
            // The part after "?" carries the server's host and port and, after "&", the session
            // name, which shows up in every GameStat request.
            Application.SetWebPage("http://127.0.0.1:" + port + "/game/runningman.unity3d?127.0.0.1:" + port + "&" + session);
        }

        public override void Dispose()
        {
            // The server is shut down before the base host teardown.
            server?.Dispose();
            base.Dispose();
        }

        static void IntoTheHub()
        {
            // The loader object appears once the bundle is loaded; (512, 384) is the middle of the
            // 1024 × 768 screen the HUD tests also use.
            RunUntil(() => GameObject.Find("Loader Click To Start"), 5, "the bundle");
            GUI.ClickAt(512, 384);
            RunUntil(() => Application.loadedLevelName == "Intro", 3, "the intro");
            Wait(0.5f);
            Press("space"); Press("space");
            RunUntil(() => Application.loadedLevelName == "Hub" && GameManager.instance.CurrentState == GameManager.State.Running, 8, "the hub");
        }

        static void Walk(Vector3 to)
        {
            GameObject.FindWithTag("Player").transform.position = to;
            Host.Step(); Host.Step();
        }

        [Fact]
        public void GateStaysClosedForTheUnpaidUserAndOpensOnlyWhenTheServerGrantsAccess()
        {
            WebPlayer();
            StartGame();
            IntoTheHub();
            Door door = GameObject.Find("Registered Access Door").GetComponent<Door>();
            // Walking onto the check starts the access test, which plays a voice line and pauses
            // the game on the restriction screen.
            Walk(GameObject.Find("Registered Access Check").transform.position);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.AccessRestricted, 5, "the restriction screen");
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_checking_access"));
            Assert.True(GameManager.instance.Paused);
            Assert.True(OnScreen("access_registered") && OnScreen("Register/Login") && OnScreen("Replay a Mission"));
            GUI.Click("Register/Login"); Host.Step();
            // Register/Login asks the page to open window 0.
            Assert.Equal("OpenNewWindow(0)", Application.ExternalCalls.Last());

            // While restricted, the game keeps asking for UserInfo: at least two more requests
            // within 11 s.
            int polls = server.Requests.Count(r => r == "UserInfo");
            Wait(11f);
            Assert.True(server.Requests.Count(r => r == "UserInfo") >= polls + 2);
            // Without access there is no Continue button, and the door stays closed.
            Assert.False(OnScreen("Continue"));
            Assert.True(door.IsClosed);

            // Replay a Mission shows the mission list; Continue there leads back to the
            // restriction, not into the game.
            GUI.Click("Replay a Mission"); Host.Step(); Host.Step();
            Assert.True(OnScreen("Training Day 1"));
            GUI.Click("Continue"); Host.Step(); Host.Step();
            Assert.Equal(GameManager.State.AccessRestricted, GameManager.instance.CurrentState);

            // Type 2 on the server means a registered user; the next poll must see it within 7 s
            // and offer Continue.
            server.UserType = 2;
            RunUntil(() => OnScreen("Continue"), 7, "access to be granted");
            GUI.Click("Continue"); Host.Step();
            Assert.Equal(GameManager.State.Running, GameManager.instance.CurrentState);
            RunUntil(() => door.IsOpen, 4, "the access door to open");
            Assert.Contains(AudioSource.Log, l => l.Contains("sara_access_granted"));
        }

        [Fact]
        public void PayingGateAsksForTheShopAndStaysClosedWithoutAServer()
        {
            // With no server the paying gate can never open: it offers the shop (window 1) and
            // stays restricted.
            StartGame();
            IntoTheHub();
            Walk(GameObject.Find("Paying Access Check").transform.position);
            RunUntil(() => GameManager.instance.CurrentState == GameManager.State.AccessRestricted, 5, "the restriction screen");
            Assert.True(OnScreen("access_paying") && OnScreen("Go to the Shop"));
            GUI.Click("Go to the Shop"); Host.Step();
            Assert.Equal("OpenNewWindow(1)", Application.ExternalCalls.Last());
            Wait(8f);
            Assert.Equal(GameManager.State.AccessRestricted, GameManager.instance.CurrentState);
            Assert.True(GameObject.Find("Paying Access Door").GetComponent<Door>().IsClosed);
        }

        [Fact]
        public void WebPlayerReportsToTheServerAndGetsItsProgressBack()
        {
            WebPlayer("first");
            StartGame();
            // A web player waits for the server before it offers the loader's click-to-start.
            Assert.False(GameObject.Find("Loader Click To Start"));
            IntoTheHub();
            var reqs = server.Requests;
            // The first three requests come in any order, so both sides are sorted; GameStat lines
            // are cut to 26 characters, exactly "GameStat,first,systeminfo,", to drop their
            // variable payload.
            Assert.Equal(new[] { "GameStat,first,systeminfo,", "UserInfo", "UserInitialize" }, reqs.Take(3).Select(r => r.StartsWith("GameStat") ? r.Substring(0, 26) : r).OrderBy(r => r));
            Assert.Contains(reqs, r => r.StartsWith("GameStat,first,loadtime,"));
            Assert.Contains(reqs, r => r.StartsWith("GameStat,first,loadlevel,0,"));
            // Progress goes out as "difficulty|index" for the reached and then the unlocked
            // checkpoint; a fresh game sends zeros.
            Assert.Contains("UserData,0|0,0|0", reqs);
            RunUntil(() => server.Requests.Any(r => r.StartsWith("GameStat,first,fps,")), 52, "the fps stat after 3000 frames of play");

            // Progress is set by hand and sent, so the second run below can get it back from the
            // server.
            LevelManager.instance.lastUnlockedCheckpoint.levelIndex = 3;
            LevelManager.instance.lastReachedCheckpoint.levelIndex = 3;
            LevelManager.instance.lastUnlockedCheckpoint.difficulty = GameManager.Difficulty.Medium;
            UserManager.instance.SendUserData();
            GameManager.instance.PlayerDied();
            Wait(1f);
            Assert.Contains(server.Requests, r => r.StartsWith("GameStat,first,playerdied,"));

            // A second run with the same server, on a page whose player file has another name:
            // UserInitialize brings the progress back, the bundle comes from the page's folder.
            int port = server.Port;
            // The server lives in this test object, so it keeps the stored progress across Reset.
            Host.Reset();
            Application.SetWebPage("http://127.0.0.1:" + port + "/game/play.unity3d?127.0.0.1:" + port + "&second");
            StartGame();
            // UserInitialize brings back reached index 3 and unlocked Medium; one more step lets
            // the managers take them over.
            RunUntil(() => UserManager.instance.UserInitialized, 2, "the user to be initialized");
            Host.Step();
            Assert.Equal(3, LevelManager.instance.lastReachedCheckpoint.levelIndex);
            Assert.Equal(GameManager.Difficulty.Medium, LevelManager.instance.lastUnlockedCheckpoint.difficulty);
            RunUntil(() => GameObject.Find("Loader Click To Start"), 5, "the bundle");
        }

        /// <summary>
        /// Calls UserManager's private encode, so the answers below are in the form the callbacks
        /// expect.
        /// </summary>
        static string Encode(string s) { return (string)typeof(UserManager).GetMethod("encode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UserManager.instance, new object[] { s }); }
        static void Answer(string callback, string data)
        {
            // Feeds an encoded answer to a private callback, as if it had come from the server.
            typeof(UserManager).GetMethod(callback, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UserManager.instance, new object[] { Encode(data) });
        }

        [Fact]
        public void UserTypeAndProgressAnswersAreReadAsTheProtocolSays()
        {
            StartGame();
            UserManager um = UserManager.instance;
            // An anonymous user passes only the Anonymous check.
            Assert.True(um.CheckUserAccess(UserManager.EUserType.Anonymous));
            Assert.False(um.CheckUserAccess(UserManager.EUserType.Registered));
            // Answer "2" gives Registered, and "1" gives Paying, which then also passes the Paying
            // check; a type answer also marks the user as initialized.
            Answer("usertypeCB", "2");
            Assert.Equal(UserManager.EUserType.Registered, um.UserType);
            Assert.True(um.CheckUserAccess(UserManager.EUserType.Registered));
            Assert.False(um.CheckUserAccess(UserManager.EUserType.Paying));
            Answer("usertypeCB", "1");
            Assert.True(um.CheckUserAccess(UserManager.EUserType.Paying));
            Assert.True(um.UserInitialized);

            LevelManager lm = LevelManager.instance;
            // None of the three malformed answers ("none", a single pair, a non-number) sets a
            // checkpoint, so both stay at −1.
            Answer("UserInitializeCB", "none");
            Answer("UserInitializeCB", "2|4");
            Answer("UserInitializeCB", "x|4,1");
            Assert.Equal(-1, lm.lastReachedCheckpoint.levelIndex);
            Assert.Equal(-1, lm.lastUnlockedCheckpoint.levelIndex);
            // Each pair is difficulty|index: "1|2" is Medium at index 2, "2|5" is Hard at index 5.
            Answer("UserInitializeCB", "1|2,2|5");
            Assert.Equal(2, lm.lastReachedCheckpoint.levelIndex);
            Assert.Equal(GameManager.Difficulty.Medium, lm.lastReachedCheckpoint.difficulty);
            Assert.Equal(5, lm.lastUnlockedCheckpoint.levelIndex);
            Assert.Equal(GameManager.Difficulty.Hard, lm.lastUnlockedCheckpoint.difficulty);
        }
    }
}
