/*
 * JSON shapes for a file version sent to the review server. Every version carries a hash, a path,
 * a version name and a change kind. A current version points to its previous one, and the previous
 * one carries commit details. Both enums serialize as their names, not as numbers.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CodeCollaboratorClient
{
    public abstract class BaseVersionDescriptor
    {
        [JsonProperty(PropertyName = "md5")]
        public string Md5 { get; set; }

        [JsonProperty(PropertyName = "scmPath")]
        public string ScmPath { get; set; }

        [JsonProperty(PropertyName = "scmVersionName")]
        public string ScmVersionName { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "action")]
        public Action Action { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "source")]
        public Source Source
        {
            // Read-only and fixed, so every descriptor serializes with source CHECKEDIN.
            get { return Source.CHECKEDIN; }
        }
    }

    public class VersionDescriptor : BaseVersionDescriptor
    {
        [JsonProperty(PropertyName = "baseVersion")]
        public PreviousVersionDescriptor BaseVersion { get; set; }
    }

    public class PreviousVersionDescriptor : BaseVersionDescriptor
    {
        [JsonProperty(PropertyName = "commitInfo")]
        public CodeCollaboratorClient.Model.CommitInfo CommitInfo { get; set; }
    }
}
