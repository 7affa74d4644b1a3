/*
 * Reads the command line as flag and value pairs and returns null for any line it can't use, so
 * the caller prints USAGE.
 */
namespace CodeCollaboratorClient
{
    /// <summary>
    /// The command line: exactly one of --branch and --changeset, then --review and --title when
    /// given.
    /// </summary>
    class Args
    {
        internal const string USAGE = "usage: CodeCollaboratorClient (--branch <branch name> | " +
            "--changeset <changeset id>) [--review <review id>] [--title <text>]";

        internal string BranchName { get; private set; }
        internal long? ChangesetId { get; private set; }
        internal string ReviewId { get; private set; }
        internal string Title { get; private set; }

        /// <summary>
        /// Returns null when the command line is wrong.
        /// </summary>
        internal static Args Parse(string[] args)
        {
            Args result = new Args();
            // Steps over flag/value pairs; an odd count, such as --branch alone, leaves a flag
            // without a value and gives null.
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length)
                    return null;

                string value = args[i + 1];
                // A repeated flag keeps its last value: --review 1 --review 2 gives review 2.
                switch (args[i])
                {
                    case "--branch":
                        result.BranchName = value;
                        break;
                    case "--changeset":
                        long changesetId;
                        // A value that is not a whole number, such as two, gives null.
                        if (!long.TryParse(value, out changesetId))
                            return null;
                        result.ChangesetId = changesetId;
                        break;
                    case "--review":
                        result.ReviewId = value;
                        break;
                    case "--title":
                        result.Title = value;
                        break;
                    default:
                        return null;
                }
            }

            // Null when both or neither of branch and changeset are set; an empty command line
            // sets neither.
            if ((result.BranchName == null) == (result.ChangesetId == null))
                return null;

            return result;
        }
    }
}
