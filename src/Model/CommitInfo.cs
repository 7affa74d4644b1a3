/*
 * JSON commit details for a version: id, author, comment, ISO-formatted date and host id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace CodeCollaboratorClient.Model
{
    public class CommitInfo
    {
        [JsonProperty(PropertyName = "scmId")]
        public string ScmId { get; set; }

        [JsonProperty(PropertyName = "author")]
        public string Author { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Read-only and fixed, so every commit serializes as not local.
        /// </summary>
        [JsonProperty(PropertyName = "local")]
        public bool Local { get { return false; } }

        [JsonProperty(PropertyName = "hostGuid")]
        public string HostGuid { get; set; }
    }
}
