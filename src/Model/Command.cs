/*
 * JSON request naming a server command and carrying its arguments as a name-to-value map.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CodeCollaboratorClient.Model
{
    public class Command
    {
        [JsonProperty(PropertyName = "command")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "args")]
        public Dictionary<string, object> Args { get; set; }
    }
}
