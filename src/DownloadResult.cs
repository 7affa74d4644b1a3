/*
 * Pairs a zip path with an Md5Store that starts out new for each result.
 */
namespace CodeCollaboratorClient
{
    class DownloadResult
    {
        internal string ZipPath;
        internal Md5Store Md5Store = new Md5Store();
    }
}
