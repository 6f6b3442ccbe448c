// Stand-in for UnityEngine's WWW and WWWForm: real HTTP through HttpClient, running in the background.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, HeadlessPlayer.ToServer(url));
                if (form != null) form.Fill(request);
            }
            catch (Exception e) { m_Error = e.Message; m_Done = true; return; }
            _ = Run(request);
        }

        async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (var response = await s_Client.SendAsync(request, m_Cancel.Token))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { m_Error = e.Message; }
            finally { m_Done = true; }
        }

        public bool isDone => m_Done;
        /// <summary>
        /// Unity's WWW reports fractional download progress, but this stub gives 0 until the
        /// request finishes and then jumps to 1.
        /// </summary>
        public float progress => m_Done ? 1f : 0f;
        public string error => m_Done ? m_Error : null;
        public byte[] bytes => m_Done ? m_Bytes : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public void Dispose() => m_Cancel.Cancel();
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, HttpContent>> m_Fields = new List<KeyValuePair<string, HttpContent>>();
        readonly List<KeyValuePair<string, string>> m_Plain = new List<KeyValuePair<string, string>>();
        bool m_Binary;

        public Hashtable headers { get; } = new Hashtable();
        public void AddField(string fieldName, string value, Encoding e)
        {
            // The url-encoded body built from these pairs ignores the encoding argument and uses
            // the default UTF-8 of FormUrlEncodedContent; only multipart bodies use it, whereas
            // Unity encodes the value with the given encoding in both cases.
            m_Plain.Add(new KeyValuePair<string, string>(fieldName, value));
            m_Fields.Add(new KeyValuePair<string, HttpContent>(fieldName, new ByteArrayContent(e.GetBytes(value ?? ""))));
        }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Binary = true;
            var c = new ByteArrayContent(contents);
            c.Headers.TryAddWithoutValidation("Content-Type", mimeType ?? "application/octet-stream");
            m_Fields.Add(new KeyValuePair<string, HttpContent>(fieldName + "\n" + (fileName ?? fieldName + ".dat"), c));
        }

        // Fields go url-encoded, or as multipart/form-data once binary data is added; headers go with the request.
        internal void Fill(HttpRequestMessage request)
        {
            if (m_Binary)
            {
                var multi = new MultipartFormDataContent();
                foreach (var f in m_Fields)
                {
                    int nl = f.Key.IndexOf('\n');
                    if (nl < 0) multi.Add(f.Value, f.Key);
                    else multi.Add(f.Value, f.Key.Substring(0, nl), f.Key.Substring(nl + 1));
                }
                request.Content = multi;
            }
            else request.Content = new FormUrlEncodedContent(m_Plain);
            foreach (DictionaryEntry h in headers)
            {
                string key = h.Key.ToString(), value = h.Value?.ToString();
                if (string.Equals(key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!request.Headers.TryAddWithoutValidation(key, value)) request.Content.Headers.TryAddWithoutValidation(key, value);
            }
        }
    }
}
