// Stand-in for UnityEngine.WWW and UnityEngine.AssetBundle. A `file://` address reads that file. An http(s) address
// is answered from the folder AnswersFolder (env UNITY_WWW_FOLDER): the file at the address's path under it, the
// query ignored; with no folder, or while StandIn.Device.Offline is set, the request fails as on an offline device,
// and with no such file as a 404. The request completes at once (isDone). As an IEnumerator, MoveNext is !isDone, so
// a coroutine can yield it.
// LoadFromCacheOrDownload loads the same way; the AssetBundle of a loaded file holds one TextAsset, named after the
// file, with the file's bytes.
using System;
using System.Collections;
using System.IO;

namespace UnityEngine
{
    public sealed class WWW : IDisposable, IEnumerator
    {
        private byte[] m_Bytes;
        private readonly string m_Error;
        private readonly string m_Name;
        private AssetBundle m_AssetBundle;

        public static string AnswersFolder { get; set; } = Environment.GetEnvironmentVariable("UNITY_WWW_FOLDER");

        public WWW(string url)
        {
            string path = null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = url.Substring("file://".Length);
                m_Error = File.Exists(path) ? null : "Couldn't open file " + path;
            }
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var uri = new Uri(url);
                if (string.IsNullOrEmpty(AnswersFolder) || StandIn.Device.Offline)
                {
                    m_Error = "Could not resolve host: " + uri.Host;
                }
                else
                {
                    path = Path.Combine(AnswersFolder, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
                    m_Error = File.Exists(path) ? null : "404 Not Found";
                }
            }
            else
            {
                m_Error = "Unsupported URL: " + url;
            }

            if (m_Error == null)
            {
                m_Bytes = File.ReadAllBytes(path);
                m_Name = Path.GetFileNameWithoutExtension(path);
                Debug.Log("[www] " + url + " -> " + m_Bytes.Length + " bytes");
            }
            else
            {
                Debug.Log("[www] " + url + " -> error: " + m_Error);
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string error
        {
            get { return m_Error; }
        }

        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null && m_Bytes != null)
                {
                    m_AssetBundle = new AssetBundle(m_Name, m_Bytes);
                }
                return m_AssetBundle;
            }
        }

        public void Dispose()
        {
            m_Bytes = null;
            m_AssetBundle = null;
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !isDone;
        }

        void IEnumerator.Reset()
        {
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly string m_Name;
        private readonly byte[] m_Bytes;

        internal AssetBundle(string name, byte[] bytes)
        {
            m_Name = name;
            m_Bytes = bytes;
            this.name = name;
        }

        public Object[] LoadAll()
        {
            var asset = new TextAsset();
            asset.m_Bytes = m_Bytes;
            asset.m_Asset = true;
            asset.name = m_Name;
            return new Object[] { asset };
        }
    }
}
