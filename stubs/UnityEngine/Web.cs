// Stands in for UnityEngine.WWW and WWWForm: real HTTP through System.Net.Http (GET, or POST of a form). The
// request runs on a background task that only sets the fields; `yield return www` waits until it is done: the
// frame that first asks blocks until the answer is in (30 s at most), so the game's own timeouts, counted in
// frames, never race the real time a request takes and runs are repeatable. Before
// sending, a URL that starts with a prefix mapped by the setting WWW_HOST_MAP ("from=to;from2=to2") is rewritten.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        /// <summary>The form as application/x-www-form-urlencoded.</summary>
        internal byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;
        readonly Task sending;
        string textValue, errorValue;

        public string url { get; }
        /// <summary>Null on success; for an HTTP error status, "code reason" (the body is still in text).</summary>
        public string error { get { return done ? errorValue : null; } }
        public string text { get { return done ? textValue ?? "" : ""; } }
        public override bool keepWaiting { get { sending.Wait(TimeSpan.FromSeconds(30)); return !done; } }

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            byte[] post = form != null ? form.data : null;
            sending = Task.Run(() => Send(Map(url), post));
        }

        /// <summary>Rewrites url by the setting WWW_HOST_MAP ("https://from.example/=http://127.0.0.1:PORT/;...").</summary>
        static string Map(string url)
        {
            string map = Environment.GetEnvironmentVariable("WWW_HOST_MAP");
            if (string.IsNullOrEmpty(map) || url == null) return url;
            foreach (string pair in map.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                string from = pair.Substring(0, eq).Trim();
                if (url.StartsWith(from, StringComparison.Ordinal)) return pair.Substring(eq + 1).Trim() + url.Substring(from.Length);
            }
            return url;
        }

        async Task Send(string target, byte[] postData)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    textValue = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                    if (!response.IsSuccessStatusCode) errorValue = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorValue = (e.InnerException ?? e).Message;
            }
            done = true;
        }
    }
}
