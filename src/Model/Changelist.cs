/*
 * JSON body listing a change's version descriptors together with its commit details.
 */
using Newtonsoft.Json;
namespace CodeCollaboratorClient.Model
{
    public class Changelist
    {
        [JsonProperty(PropertyName = "versions")]
        public VersionDescriptor[] Versions { get; set; }

        [JsonProperty(PropertyName = "commitInfo")]
        public CommitInfo CommitInfo { get; set; }
    }
}
