/*
 * Downloads the base and changed revision of each difference into a fresh temporary folder and
 * stores each file under its MD5 hex name, so identical contents share one entry; then it zips the
 * folder. Md5Store records which hash belongs to each repository and revision id, plus the hash of
 * an added empty file, so callers can refer to zip entries by revision. The temporary folder is
 * removed afterwards. Only the zip, placed beside it in the system temp path, survives, and the
 * caller must delete it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace CodeCollaboratorClient
{
    static class FileDownloader
    {
        internal static DownloadResult DownloadToZip(List<ClientDiff> differences)
        {
            DownloadResult result = new DownloadResult();
            string tmpDir = CreateTmpDirectory();
            try
            {
                foreach(ClientDiff diff in differences)
                {
                    string md5 = DownloadRevision(diff.Mount.RepSpec, diff.Diff.Base, tmpDir);
                    // A null md5 means that side of the difference had no revision, so nothing is
                    // recorded for it.
                    if (md5 != null)
                        result.Md5Store.Set(diff.Mount.RepSpec, diff.Diff.Base.Id, md5);

                    md5 = DownloadRevision(diff.Mount.RepSpec, diff.Diff.RevInfo, tmpDir);
                    if (md5 != null)
                        result.Md5Store.Set(diff.Mount.RepSpec, diff.Diff.RevInfo.Id, md5);
                }

                // Added after all downloads so the zip always holds an empty-content entry whose
                // hash callers can reference.
                result.Md5Store.EmptyFile = EnsureEmptyFile(tmpDir);
                result.ZipPath = BuildZip(tmpDir);

                return result;
            }
            finally
            {
                // Runs on success and failure alike; the zip lives outside this folder, so it is
                // not removed here.
                if (Directory.Exists(tmpDir))
                    Directory.Delete(tmpDir, true);
            }
        }

        static string CreateTmpDirectory()
        {
            string tmpDir = Path.GetFullPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Directory.CreateDirectory(tmpDir);
            return tmpDir;
        }

        static string DownloadRevision(RepositorySpec repSpec, RevisionInfo revisionInfo, string tmpDir)
        {
            if (revisionInfo == null)
                return null;

            string destinationPath = Path.Combine(tmpDir, Guid.NewGuid().ToString());
            PlasticApi.GetFile(repSpec, revisionInfo, destinationPath);

            string md5 = CalculateMd5Sum(destinationPath);
            SetMd5FileName(tmpDir, destinationPath, md5);

            return md5;
        }

        static string EnsureEmptyFile(string tmpDir)
        {
            string destinationPath = Path.Combine(tmpDir, Guid.NewGuid().ToString());
            File.WriteAllText(destinationPath, string.Empty);

            string md5 = CalculateMd5Sum(destinationPath);
            SetMd5FileName(tmpDir, destinationPath, md5);

            return md5;
        }

        static void SetMd5FileName(string tmpDir, string filePath, string md5)
        {
            // Same content gives the same hash, so a second copy is dropped and the existing entry
            // stands for both revisions.
            if (File.Exists(Path.Combine(tmpDir, md5)))
            {
                File.Delete(filePath);
                return;
            }

            File.Move(filePath,
                      Path.Combine(tmpDir, md5));
        }

        //https://support.microsoft.com/en-us/help/301380/how-to-calculate-and-compare-the-md5-checksum-of-a-file-in-visual-c
        static string CalculateMd5Sum(string path)
        {
            byte[] hash;
            using (MD5 crypto = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                hash = crypto.ComputeHash(stream);
            }

            StringBuilder md5 = new StringBuilder();
            foreach (byte b in hash)
            {
                // Two lowercase hex digits per byte, so the 16-byte hash becomes a 32-character
                // name.
                md5.AppendFormat("{0:x2}", b);
            }
            return md5.ToString();
        }

        static string BuildZip(string tmpDir)
        {
            // Written to the temp root rather than inside tmpDir, which keeps the archive out of
            // its own source folder and out of the final cleanup.
            string zipPath = Path.Combine(Path.GetTempPath(), string.Format("{0}.zip", Guid.NewGuid()));
            ZipFile.CreateFromDirectory(tmpDir, zipPath);
            return zipPath;
        }
    }

    class Md5Store
    {
        internal string EmptyFile = string.Empty;

        internal string Get(RepositorySpec repSpec, long revId)
        {
            Dictionary<long, string> md5ByRev;
            // Returns null when either the repository or the revision id was never recorded.
            if (!mStore.TryGetValue(repSpec, out md5ByRev))
                return null;

            string md5;
            if (!md5ByRev.TryGetValue(revId, out md5))
                return null;

            return md5;
        }

        internal void Set(RepositorySpec repSpec, long revId, string md5)
        {
            Dictionary<long, string> md5ByRev;
            if (!mStore.TryGetValue(repSpec, out md5ByRev))
            {
                md5ByRev = new Dictionary<long, string>();
                mStore.Add(repSpec, md5ByRev);
            }

            // Indexer assignment, so setting the same revision again overwrites its hash instead
            // of throwing.
            md5ByRev[revId] = md5;
        }

        Dictionary<RepositorySpec, Dictionary<long, string>> mStore = new Dictionary<RepositorySpec, Dictionary<long, string>>();
    }
}
