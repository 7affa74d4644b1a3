using Newtonsoft.Json;

namespace CodeCollaboratorClient.Model
{
    /// <summary>
    /// One error entry in the server's reply.
    /// </summary>
    public class Error
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
    }
}
