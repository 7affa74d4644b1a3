/*
 * Thin static wrapper over the Plastic SCM client libraries. Init prepares assembly resolution,
 * localization and client handlers. The other methods resolve the current repository, branches and
 * changesets, compute differences and fetch revision contents to files. Each call creates a fresh
 * base-commands object or asks the shared connection for the server's item handler.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;
using System.Collections.Generic;
using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Utils;

namespace CodeCollaboratorClient
{
    static class PlasticApi
    {
        internal static void Init()
        {
            Codice.Client.Common.AssemblyResolver.Enabled();
            // If the configured language cannot be loaded, localization is still initialized with
            // an empty language before the error propagates, and handler registration is then
            // skipped.
            try
            {
                string language = ClientConfig.Get().GetLanguage();
                Localization.Init(language);
            }
            catch(System.Exception)
            {
                Localization.Init(string.Empty);
                throw;
            }

            ClientHandlers.Register();
        }

        internal static RepositoryInfo GetCurrentRepository()
        {
            return GetBaseCommands().GetRepositoryInfoFromPath(CurrentDirectory.Get());
        }

        /// <summary>
        /// Returns null when the repository has no branch of that name.
        /// </summary>
        internal static BranchInfo GetBranchInfo(RepositoryInfo repInfo, string branchName)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).GetBranchInfo(repInfo.Id, branchName);
        }

        internal static List<ClientDiff> GetBranchDifferences(RepositoryInfo repInfo, BranchInfo brInfo)
        {
            IItemHandler branchGetter = CmConnection.Get().GetItemHandler(repInfo.Server);
            // The diff spans from the changeset the branch started from to the branch's head
            // changeset, covering all of the branch's changes.
            ChangesetInfo parentCset = branchGetter.GetParentChangesetForBranch(repInfo.Id, brInfo.Id);

            return GetBaseCommands().DiffChangeset(repInfo, parentCset.ChangesetId, brInfo.Changeset);
        }

        internal static List<ClientDiff> GetChangesetDifferences(RepositoryInfo repInfo, ChangesetInfo cset)
        {
            // Compares the changeset with its parent, giving just that changeset's own changes.
            return GetChangesetDifferences(repInfo, cset.ParentId, cset.ChangesetId);
        }

        internal static List<ClientDiff> GetChangesetDifferences(RepositoryInfo repInfo, long srcCsetId, long dstCsetId)
        {
            return GetBaseCommands().DiffChangeset(repInfo, srcCsetId, dstCsetId);
        }

        internal static void GetFile(RepositorySpec repSpec, RevisionInfo revInfo, string output)
        {
            GetBaseCommands().GetRevisionDataToFile(repSpec, revInfo, output);
        }

        internal static RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec)
        {
            return GetBaseCommands().GetRepositoryInfo(repSpec.Name, repSpec.Server);
        }

        internal static IList<ChangesetInfo> GetChangesetInfos(RepositorySpec repSpec, List<long> csetIds)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);
            // The repository id is needed because the item handler queries by id, not by spec.
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            return itemHandler.GetChangesetsInfo(repInfo.Id, csetIds);
        }

        internal static string GetConfigFilePath(string name)
        {
            return ConfigFileLocation.GetConfigFilePath(name);
        }

        static IBaseCommands GetBaseCommands()
        {
            // A new instance per call; nothing is cached between calls.
            return new BaseCommandsImpl();
        }
    }
}
