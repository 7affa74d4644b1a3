/*
 * Gets the differences to review from the workspace's current repository, either those of a named
 * branch or those of one changeset, and throws with a readable message when the branch or
 * changeset doesn't exist.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace CodeCollaboratorClient
{
    static class DifferencesRetriever
    {
        internal static List<ClientDiff> GetDifferences(Args clientArgs)
        {
            RepositoryInfo repInfo = PlasticApi.GetCurrentRepository();

            if (clientArgs.BranchName != null)
            {
                BranchInfo brInfo = PlasticApi.GetBranchInfo(repInfo, clientArgs.BranchName);
                if (brInfo == null)
                    throw new Exception(string.Format("Branch '{0}' not found", clientArgs.BranchName));

                return PlasticApi.GetBranchDifferences(repInfo, brInfo);
            }

            // Args.Parse returns an Args only with exactly one of branch and changeset set, so
            // with no branch this id has a value.
            long csetId = clientArgs.ChangesetId.Value;
            IList<ChangesetInfo> csets = PlasticApi.GetChangesetInfos(repInfo.RepSpec, new List<long>() { csetId });
            if (csets.Count == 0)
                throw new Exception(string.Format("Changeset {0} not found", csetId));

            return PlasticApi.GetChangesetDifferences(repInfo, csets[0]);
        }
    }
}
