using System.Net;

using CodeCollaboratorClient.Model;

using Newtonsoft.Json;

namespace CodeCollaboratorClient
{
    /// <summary>
    /// Talks to the review server: its JSON API and its content upload.
    /// </summary>
    class CommandRunner
    {
        internal CommandRunner(string serverUrl)
        {
            mServerUrl = serverUrl.TrimEnd('/');
        }

        /// <summary>
        /// Sends the commands in one request; the results come back in the same order.
        /// </summary>
        internal CommandResult[] Run(params Command[] commands)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string response = client.UploadString(mServerUrl + "/services/json/v1",
                                                      JsonConvert.SerializeObject(commands));
                return JsonConvert.DeserializeObject<CommandResult[]>(response);
            }
        }

        /// <summary>
        /// Throws with the server's status when the upload is refused.
        /// </summary>
        internal void UploadZip(string zipPath, Credentials credentials)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers.Add(credentials.GetCookieHeader());
                client.UploadFile(mServerUrl + "/contentupload", zipPath);
            }
        }

        readonly string mServerUrl;
    }
}
