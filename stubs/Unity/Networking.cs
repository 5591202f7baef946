// Stand-in for the Unity engine: WWWForm and UnityWebRequest handed on to HttpClient
// (form-urlencoded POST).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWWForm {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }
}

namespace UnityEngine.Networking {
    public class DownloadHandler {
        public string text = "";
    }

    public class UnityWebRequest {
        /// <summary>
        /// Requests give up after ten seconds and then count as network errors, while Unity's
        /// UnityWebRequest has no timeout unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
        readonly string url;
        readonly WWWForm form;
        Task task;
        long responseCode;
        bool networkError;
        public DownloadHandler downloadHandler = new DownloadHandler();

        UnityWebRequest(string url, WWWForm form) { this.url = url; this.form = form; }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData);

        public object SendWebRequest() {
            task = Task.Run(async () => {
                try {
                    var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    responseCode = (long)response.StatusCode;
                } catch (System.Exception) {
                    networkError = true;
                }
            });
            return task;
        }

        public bool isDone => task != null && task.IsCompleted;
        public bool isNetworkError => isDone && networkError;
        public bool isHttpError => isDone && responseCode >= 400;
    }
}
