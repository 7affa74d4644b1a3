/*
 * Turns a list of differences into one ReviewService.addFiles command. Each difference becomes a
 * version paired with its base version, and each side is identified by an MD5 taken from the
 * Md5Store. Versions are grouped by the changeset that made them. GetCommitInfos fetches the
 * commit records for every changeset involved, new and base alike, in one lookup. Those records
 * are attached both to each changelist and to each base version.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;

using CodeCollaboratorClient.Model;

namespace CodeCollaboratorClient
{
    static class AddFilesRequestBuilder
    {
        /// <summary>
        /// Builds one changelist per changeset that made the changes; reviewId is sent only when
        /// given, otherwise the server opens a new review.
        /// </summary>
        internal static Command BuildCommand(string reviewId, List<ClientDiff> differences, Md5Store md5Store)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            if (reviewId != null)
                args.Add("reviewId", reviewId);
            args.Add("changelists", BuildChangelists(differences, md5Store));

            return new Command()
            {
                Name = "ReviewService.addFiles",
                Args = args
            };
        }

        static List<Changelist> BuildChangelists(List<ClientDiff> differences, Md5Store md5Store)
        {
            List<Changelist> result = new List<Changelist>();
            // An empty list stops here, before GetCommitInfos, which reads differences[0] and
            // would throw on an empty list.
            if (differences.Count == 0)
                return result;

            Dictionary<long, CommitInfo> commitInfos = GetCommitInfos(differences);
            // Sorted by changeset id, so changelists come out in ascending changeset order
            // whatever the order of the differences: differences from changesets 3, 2, 2 give
            // changelist 2 with two versions, then changelist 3.
            SortedDictionary<long, List<VersionDescriptor>> versionsByCset = new SortedDictionary<long, List<VersionDescriptor>>();

            foreach (ClientDiff diff in differences)
            {
                RevisionInfo baseRev = diff.Diff.Base;
                // Base is tested first: no base gives ADDED, a base without a new revision gives
                // DELETED, and both sides give MODIFIED. An added file's base keeps a null version
                // name and commit info, and the commit-info indexer throws KeyNotFoundException if
                // nothing came back for the base's changeset.
                VersionDescriptor version = new VersionDescriptor()
                {
                    Md5 = GetMd5(md5Store, diff.Mount.RepSpec, diff.Diff.RevInfo),
                    ScmPath = diff.Diff.Path,
                    ScmVersionName = diff.Diff.ChangesetId.ToString(),
                    Action = baseRev == null ? Action.ADDED :
                        diff.Diff.RevInfo == null ? Action.DELETED : Action.MODIFIED,
                    BaseVersion = new PreviousVersionDescriptor()
                    {
                        Md5 = GetMd5(md5Store, diff.Mount.RepSpec, baseRev),
                        ScmPath = diff.Diff.Path,
                        ScmVersionName = baseRev == null ? null : baseRev.ChangesetId.ToString(),
                        CommitInfo = baseRev == null ? null : commitInfos[baseRev.ChangesetId]
                    }
                };

                List<VersionDescriptor> versions;
                if (!versionsByCset.TryGetValue(diff.Diff.ChangesetId, out versions))
                {
                    versions = new List<VersionDescriptor>();
                    versionsByCset.Add(diff.Diff.ChangesetId, versions);
                }
                versions.Add(version);
            }

            foreach (KeyValuePair<long, List<VersionDescriptor>> pair in versionsByCset)
            {
                // The indexer throws KeyNotFoundException when GetCommitInfos returned nothing for
                // this changeset.
                result.Add(new Changelist()
                {
                    Versions = pair.Value.ToArray(),
                    CommitInfo = commitInfos[pair.Key]
                });
            }
            return result;
        }

        /// <summary>
        /// Asks once for every changeset that made a change or a base.
        /// </summary>
        static Dictionary<long, CommitInfo> GetCommitInfos(List<ClientDiff> differences)
        {
            // Every changeset is looked up in the repository of the first difference;
            // BuildChangelists only calls this with a non-empty list.
            RepositorySpec repSpec = differences[0].Mount.RepSpec;
            List<long> csetIds = new List<long>();
            foreach (ClientDiff diff in differences)
            {
                // Ids may repeat, since one changeset can be the new side of one file and the base
                // of another; the indexer assignment below keeps one record per returned changeset
                // instead of throwing on a duplicate.
                csetIds.Add(diff.Diff.ChangesetId);
                if (diff.Diff.Base != null)
                    csetIds.Add(diff.Diff.Base.ChangesetId);
            }

            string hostGuid = PlasticApi.GetRepositoryInfo(repSpec).GUID;
            Dictionary<long, CommitInfo> result = new Dictionary<long, CommitInfo>();
            foreach (ChangesetInfo cset in PlasticApi.GetChangesetInfos(repSpec, csetIds))
            {
                result[cset.ChangesetId] = new CommitInfo()
                {
                    ScmId = cset.ChangesetId.ToString(),
                    Author = cset.Owner,
                    Comment = cset.Comment,
                    Date = cset.Date,
                    HostGuid = hostGuid
                };
            }
            return result;
        }

        /// <summary>
        /// A missing side stands as the empty file.
        /// </summary>
        static string GetMd5(Md5Store md5Store, RepositorySpec repSpec, RevisionInfo revInfo)
        {
            // An added file's base or a deleted file's new side gets md5Store.EmptyFile; for
            // example, b.c added in changeset 2 gets it as its base MD5.
            if (revInfo == null)
                return md5Store.EmptyFile;

            return md5Store.Get(repSpec, revInfo.Id);
        }
    }
}
