/*
 * JSON response holding a command's result values or its errors, with a helper that renders the
 * errors as readable text.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Text;

namespace CodeCollaboratorClient.Model
{
    public class CommandResult
    {
        internal bool HasErrors
        {
            get
            {
                // Any non-null errors array counts, even an empty one.
                return Errors != null;
            }
        }

        [JsonProperty(PropertyName = "result")]
        public Dictionary<string, string> Values { get; set; }

        [JsonProperty(PropertyName = "errors")]
        public Error[] Errors { get; set; }

        internal string GetErrorsString()
        {
            StringBuilder result = new StringBuilder();

            // Needs Errors to be set. Each error yields a line like "  [code] message (data)", and
            // the trailing newline is trimmed off.
            foreach (Error error in Errors)
            {
                result.AppendFormat("  [{0}] {1}", error.Code, error.Message);
                if (!String.IsNullOrEmpty(error.Data))
                    result.AppendFormat(" ({0})", error.Data);
                result.AppendLine();
            }

            return result.ToString().TrimEnd();
        }
    }
}
