/*
 * Enumerations for a file change's kind and for where its content comes from.
 */
namespace CodeCollaboratorClient
{
    public enum Action
    {
        ADDED,
        DELETED,
        MODIFIED,
        UNKNOWN
    }

    public enum Source
    {
        CHECKEDIN,
        LOCAL,
        UNKNOWN
    }
}
