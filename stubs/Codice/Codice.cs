// A stand-in for the version-control client library (the Codice.* namespaces), which no package
// registry serves and whose server can't be had here. It holds only the types and members that
// CodeCollaboratorClient calls. The workspace is the current folder; its repository.json stands
// for the repository on the server, each changeset giving the whole new content of the files it
// adds or changes, and null for those it deletes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Interfaces;

using Newtonsoft.Json;

namespace Codice.CM.Common
{
    public record RepositorySpec
    {
        public string Name { get; init; }
        public string Server { get; init; }
    }

    public class RepositoryInfo
    {
        /// <summary>
        /// Always 1 in this stub, whereas the real RepositoryInfo carries the repository's own id.
        /// </summary>
        public long Id { get { return 1; } }
        public string Name { get; set; }
        public string Server { get; set; }
        public string GUID { get; set; }
        public RepositorySpec RepSpec { get { return new RepositorySpec() { Name = Name, Server = Server }; } }

        [JsonProperty]
        internal List<ChangesetInfo> Changesets { get; set; }

        internal ChangesetInfo Find(long csetId)
        {
            return Changesets.FirstOrDefault(cset => cset.ChangesetId == csetId);
        }

        /// <summary>
        /// The last revision of each path along the changeset's parents; a deleted path keeps a
        /// revision with no content.
        /// </summary>
        internal Dictionary<string, RevisionInfo> GetTree(long csetId)
        {
            Dictionary<string, RevisionInfo> tree = new Dictionary<string, RevisionInfo>();
            for (ChangesetInfo cset = Find(csetId); cset != null; cset = Find(cset.ParentId))
            {
                long revId = Changesets.TakeWhile(other => other != cset).Sum(other => (long)other.Files.Count);
                foreach (KeyValuePair<string, string> file in cset.Files)
                {
                    tree.TryAdd(file.Key, new RevisionInfo()
                    {
                        Id = ++revId, ChangesetId = cset.ChangesetId, Content = file.Value
                    });
                }
            }
            return tree;
        }
    }

    public class ChangesetInfo
    {
        [JsonProperty("id")]
        public long ChangesetId { get; set; }

        [JsonProperty("parent")]
        public long ParentId { get; set; }

        public string Owner { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }

        [JsonProperty]
        internal string Branch { get; set; }

        [JsonProperty]
        internal Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
    }

    public class BranchInfo
    {
        /// <summary>
        /// The id of the branch's first changeset.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The branch's head, its newest changeset.
        /// </summary>
        public long Changeset { get; set; }
    }

    public class RevisionInfo
    {
        public long Id { get; set; }
        public long ChangesetId { get; set; }
        internal string Content { get; set; }
    }

    public class MountPoint
    {
        public RepositorySpec RepSpec { get; set; }
    }
}

namespace Codice.CM.Interfaces
{
    public interface IItemHandler
    {
        BranchInfo GetBranchInfo(long repId, string branchName);
        ChangesetInfo GetParentChangesetForBranch(long repId, long branchId);
        IList<ChangesetInfo> GetChangesetsInfo(long repId, List<long> csetIds);
    }
}

namespace Codice.Client.Commands
{
    public class ClientDiff
    {
        public MountPoint Mount { get; set; }
        public Difference Diff { get; set; }
    }

    /// <summary>
    /// Base is null for an added item and RevInfo for a deleted one; ChangesetId is the changeset
    /// that made the change.
    /// </summary>
    public class Difference
    {
        public string Path { get; set; }
        public long ChangesetId { get; set; }
        public RevisionInfo Base { get; set; }
        public RevisionInfo RevInfo { get; set; }
    }
}

namespace Codice.Client.BaseCommands
{
    public interface IBaseCommands
    {
        RepositoryInfo GetRepositoryInfoFromPath(string path);
        RepositoryInfo GetRepositoryInfo(string name, string server);
        List<ClientDiff> DiffChangeset(RepositoryInfo repInfo, long srcCsetId, long dstCsetId);
        void GetRevisionDataToFile(RepositorySpec repSpec, RevisionInfo revInfo, string output);
    }

    public class BaseCommandsImpl : IBaseCommands
    {
        public RepositoryInfo GetRepositoryInfoFromPath(string path)
        {
            string file = Path.Combine(path, "repository.json");
            if (!File.Exists(file))
                throw new Exception(string.Format("{0} is not a workspace: it has no repository.json", path));

            return JsonConvert.DeserializeObject<RepositoryInfo>(File.ReadAllText(file));
        }

        /// <summary>
        /// Ignores name and server and reads repository.json from the current folder again, whereas
        /// the real call looks the repository up on the given server.
        /// </summary>
        public RepositoryInfo GetRepositoryInfo(string name, string server)
        {
            return GetRepositoryInfoFromPath(Codice.Client.Common.CurrentDirectory.Get());
        }

        public List<ClientDiff> DiffChangeset(RepositoryInfo repInfo, long srcCsetId, long dstCsetId)
        {
            Dictionary<string, RevisionInfo> srcTree = repInfo.GetTree(srcCsetId);
            Dictionary<string, RevisionInfo> dstTree = repInfo.GetTree(dstCsetId);
            List<ClientDiff> result = new List<ClientDiff>();

            foreach (string path in srcTree.Keys.Union(dstTree.Keys).OrderBy(path => path))
            {
                RevisionInfo srcRev = srcTree.GetValueOrDefault(path);
                RevisionInfo dstRev = dstTree.GetValueOrDefault(path);
                if (srcRev?.Content == dstRev?.Content)
                    continue;

                result.Add(new ClientDiff()
                {
                    Mount = new MountPoint() { RepSpec = repInfo.RepSpec },
                    Diff = new Difference()
                    {
                        Path = path,
                        ChangesetId = dstRev == null ? dstCsetId : dstRev.ChangesetId,
                        Base = srcRev?.Content == null ? null : srcRev,
                        RevInfo = dstRev?.Content == null ? null : dstRev
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Writes the content kept in repository.json and ignores repSpec, whereas the real call
        /// fetches the revision's data from the repository's server.
        /// </summary>
        public void GetRevisionDataToFile(RepositorySpec repSpec, RevisionInfo revInfo, string output)
        {
            File.WriteAllText(output, revInfo.Content);
        }
    }
}

namespace Codice.Client.Common
{
    public static class AssemblyResolver
    {
        public static void Enabled()
        {
        }
    }

    public class ClientConfig
    {
        public static ClientConfig Get()
        {
            return new ClientConfig();
        }

        public string GetLanguage()
        {
            return "en";
        }
    }

    public static class Localization
    {
        public static void Init(string language)
        {
        }
    }

    public static class ClientHandlers
    {
        public static void Register()
        {
        }
    }

    public static class CurrentDirectory
    {
        public static string Get()
        {
            return Directory.GetCurrentDirectory();
        }
    }

    /// <summary>
    /// Configuration files live in ~/.config/codecollaboratorclient.
    /// </summary>
    public static class ConfigFileLocation
    {
        public static string GetConfigFilePath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                ".config", "codecollaboratorclient", name);
        }
    }

    public class CmConnection
    {
        public static CmConnection Get()
        {
            return new CmConnection();
        }

        /// <summary>
        /// Ignores server, and the handler it returns ignores repId and reads the current folder's
        /// repository.json, unlike the real connection, which serves the given server.
        /// </summary>
        public IItemHandler GetItemHandler(string server)
        {
            return new ItemHandler();
        }
    }

    class ItemHandler : IItemHandler
    {
        public BranchInfo GetBranchInfo(long repId, string branchName)
        {
            List<long> csetIds = GetRepository().Changesets
                .Where(cset => cset.Branch == branchName).Select(cset => cset.ChangesetId).ToList();
            if (csetIds.Count == 0)
                return null;

            return new BranchInfo() { Id = csetIds.Min(), Changeset = csetIds.Max() };
        }

        public ChangesetInfo GetParentChangesetForBranch(long repId, long branchId)
        {
            RepositoryInfo repInfo = GetRepository();
            long parentId = repInfo.Find(branchId).ParentId;
            return repInfo.Find(parentId) ?? new ChangesetInfo() { ChangesetId = parentId };
        }

        public IList<ChangesetInfo> GetChangesetsInfo(long repId, List<long> csetIds)
        {
            return GetRepository().Changesets.Where(cset => csetIds.Contains(cset.ChangesetId)).ToList();
        }

        static RepositoryInfo GetRepository()
        {
            return new BaseCommandsImpl().GetRepositoryInfoFromPath(CurrentDirectory.Get());
        }
    }
}

namespace Codice.Utils
{
    public static class CryptoServices
    {
        /// <summary>
        /// The stand-in keeps the password in the clear.
        /// </summary>
        public static string GetDecryptedPassword(string password)
        {
            return password;
        }
    }
}
