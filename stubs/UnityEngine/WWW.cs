// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): WWW downloads. file:// reads
// the file, streamed over simulated time so that progress can be seen; http:// gets or posts with the
// framework's HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public sealed class WWW : IDisposable
    {
        /// <summary>Simulated seconds a file:// download takes to stream.</summary>
        public static float FileStreamSeconds = 2f;
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(20) };
        static readonly List<WWW> s_Pending = new List<WWW>();

        readonly string m_Url;
        readonly float m_Start;
        readonly Task<(byte[], string)> m_Task;
        byte[] m_Bytes;
        string m_Error;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            m_Url = url;
            m_Start = Time.realtimeSinceStartup;
            if (url.StartsWith("file://"))
            {
                string path = url.Substring("file://".Length);
                if (!Path.IsPathRooted(path)) path = Path.Combine(AppContext.BaseDirectory, path);
                if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                else m_Error = "Couldn't open file " + path;
            }
            else if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                m_Task = Fetch(url, form);
                s_Pending.Add(this);
            }
            else m_Error = "<url> malformed";
        }

        static async Task<(byte[], string)> Fetch(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage r = form == null
                    ? await s_Client.GetAsync(url).ConfigureAwait(false)
                    : await s_Client.PostAsync(url, new FormUrlEncodedContent(form.m_Fields)).ConfigureAwait(false);
                byte[] body = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return r.IsSuccessStatusCode ? (body, null) : (body, (int)r.StatusCode + " " + r.ReasonPhrase);
            }
            catch (Exception ex) { return (null, ex.InnerException?.Message ?? ex.Message); }
        }

        /// <summary>
        /// The version is ignored and nothing is cached here, unlike Unity, which keeps downloaded
        /// bundles in a cache keyed by url and version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public string url { get { return m_Url; } }
        public bool isDone
        {
            get
            {
                if (m_Task != null)
                {
                    if (!m_Task.IsCompleted) return false;
                    if (m_Bytes == null && m_Error == null) (m_Bytes, m_Error) = m_Task.Result;
                    return true;
                }
                return m_Error != null || progress >= 1f;
            }
        }
        /// <summary>Lets the requests of the last frame end, so that a request made in one frame is done in the next.</summary>
        internal static void WaitAll()
        {
            foreach (WWW w in s_Pending) w.m_Task.Wait();
            s_Pending.Clear();
        }
        public float progress
        {
            get
            {
                if (m_Task != null) return m_Task.IsCompleted ? 1f : 0f;
                if (m_Error != null) return 1f;
                return Mathf.Clamp01((Time.realtimeSinceStartup - m_Start) / FileStreamSeconds);
            }
        }
        public string error { get { return isDone ? m_Error : null; } }
        public byte[] bytes { get { return isDone && m_Bytes != null ? m_Bytes : new byte[0]; } }
        public string data { get { return Encoding.UTF8.GetString(bytes); } }
        public string text { get { return data; } }
        public AssetBundle assetBundle
        {
            get { return isDone && m_Error == null && m_Bytes != null ? new AssetBundle { name = Path.GetFileName(m_Url), bytes = m_Bytes } : null; }
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose aborts a running download and
        /// frees its data.
        /// </summary>
        public void Dispose() { }
    }
}
