/*
 * Adds a set of changes to a review. It finds the differences, downloads both sides into an
 * MD5-named zip and builds the add-files command from the stored hashes. It then uploads the zip
 * and runs the authenticate and add-files commands in one batch. Any failed result becomes an
 * exception naming the failing command, and the zip is deleted whether or not the steps succeed.
 */
using System;
using System.Diagnostics;
using System.IO;

using CodeCollaboratorClient.Model;

using log4net;

namespace CodeCollaboratorClient
{
    static class ReviewCreator
    {
        internal static string CreateReview(Args clientArgs, Credentials credentials, Command authCommand, CommandRunner cmdRunner)
        {
            DownloadResult downloadResult = null;
            try
            {
                mLog.Debug("Finding differences...");
                var differences = DifferencesRetriever.GetDifferences(clientArgs);

                mLog.Debug("Generating ZIP package...");
                downloadResult = FileDownloader.DownloadToZip(differences);

                mLog.Debug("Creating code review...");
                Command addFilesCmd = AddFilesRequestBuilder.BuildCommand(clientArgs.ReviewId, differences, downloadResult.Md5Store);
                mLog.Debug("Uploading ZIP package...");
                // The upload comes before the command batch, whose file entries refer to the zip's
                // contents by their hashes.
                cmdRunner.UploadZip(downloadResult.ZipPath, credentials);

                CommandResult[] results = cmdRunner.Run(authCommand, addFilesCmd);
                if (HasErrors(results))
                    ProcessErrors(results, authCommand, addFilesCmd);

                // Index 1 is the add-files result, since results follow command order and
                // authentication comes first.
                string reviewId = results[1].Values["reviewId"];
                mLog.InfoFormat("Added contents to review ID {0}", reviewId);
                return reviewId;
            }
            finally
            {
                if (downloadResult != null)
                    File.Delete(downloadResult.ZipPath);
            }
        }

        static bool HasErrors(CommandResult[] results)
        {
            foreach (var result in results)
            {
                if (result.HasErrors)
                    return true;
            }

            return false;
        }

        internal static void ProcessErrors(CommandResult[] results, params Command[] commands)
        {
            for (int i = 0; i < results.Length; ++i)
            {
                CommandResult result = results[i];
                if (!result.HasErrors)
                    continue;

                // When there are more results than commands, a failing extra result is reported
                // without a command name.
                if (i >= commands.Length)
                    throw new Exception(string.Format("Unknown command failed:{1}{0}",
                                                      result.GetErrorsString(),
                                                      Environment.NewLine));

                // Throws on the first failed result, e.g. "Command 'X' failed:" followed by a
                // newline and the error lines.
                throw new Exception(string.Format("Command '{0}' failed:{2}{1}",
                                                  commands[i].Name,
                                                  result.GetErrorsString(),
                                                  Environment.NewLine));
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("CodeCollaboratorClient");
    }
}
