/*
 * Changes a review's title by sending the editReview command with the review id and the new title,
 * batched after the given authenticate command.
 */
using System.Collections.Generic;

using CodeCollaboratorClient.Model;

namespace CodeCollaboratorClient
{
    static class ReviewEditor
    {
        const string TITLE_ARG_KEY = "title";

        internal static void EditTitle(string reviewId,
                                       string title,
                                       Command authCommand,
                                       CommandRunner cmdRunner)
        {
            Command editCmd = new Command()
            {
                Name = "ReviewService.editReview",
                Args = new Dictionary<string, object>()
                {
                    { "reviewId", reviewId },
                    { TITLE_ARG_KEY, title }
                }
            };

            // The authenticate command is placed ahead of the edit in the same batch, as in
            // ReviewCreator.
            cmdRunner.Run(authCommand, editCmd);
        }
    }
}
