using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Newtonsoft.Json.Linq;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CodeCollaboratorClient.Tests
{
    /// <summary>
    /// Starts the review-server stand-in on 127.0.0.1 and lays out a workspace whose branch
    /// /main/task001 changes a.c and adds b.c in changeset 2, then deletes old.c in changeset 3.
    /// </summary>
    public class Workspace : IDisposable
    {
        internal readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        internal readonly string Url;
        readonly Process mServer;

        public Workspace()
        {
            Directory.CreateDirectory(Path.Combine(Root, "ws"));
            // Written with single quotes, which the Newtonsoft reader accepts; changeset 1 holds
            // the contents a and old that the tests expect as bases.
            File.WriteAllText(Path.Combine(Root, "ws", "repository.json"), @"{'name': 'demo', 'server': 'localhost:8087', 'guid': 'g1',
                'changesets': [
                {'id': 1, 'parent': 0, 'branch': '/main', 'owner': 'ann', 'files': {'/a.c': 'a', '/old.c': 'old'}},
                {'id': 2, 'parent': 1, 'branch': '/main/task001', 'owner': 'ann', 'files': {'/a.c': 'a2', '/b.c': 'b'}},
                {'id': 3, 'parent': 2, 'branch': '/main/task001', 'owner': 'bob', 'files': {'/old.c': null}}]}");

            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The server gets Root as its data folder, so review files and uploaded content land
            // there, and user ann with password secret, matching CONF.
            mServer = Process.Start("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "ReviewServer.dll"),
                "--urls", Url, "--data", Root, "--user", "ann:secret" });
            // Waits at most 300 times 100 ms, 30 seconds, and goes on even if the server never
            // answers.
            for (int i = 0; i < 300 && !IsListening(); i++)
                Thread.Sleep(100);
        }

        bool IsListening()
        {
            try
            {
                new TcpClient("127.0.0.1", new Uri(Url).Port).Dispose();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Kill comes first so the server stops writing into Root before it is deleted.
            mServer.Kill();
            Directory.Delete(Root, true);
        }
    }

    public class JobTests : IClassFixture<Workspace>
    {
        public JobTests(Workspace workspace)
        {
            mWorkspace = workspace;
        }

        [Fact]
        public void ReviewsEveryChangeOfABranch()
        {
            string reviewId = RunToReview("--branch", "/main/task001");

            // Versions come grouped by changeset, 2 before 3, and within changeset 2 in path
            // order; an added file's base and a deleted file's new side carry the MD5 of the empty
            // string.
            Assert.Equal(new[]
            {
                "2 ann /a.c MODIFIED " + Md5("a2") + " " + Md5("a"),
                "2 ann /b.c ADDED " + Md5("b") + " " + Md5(""),
                "3 bob /old.c DELETED " + Md5("") + " " + Md5("old")
            }, Versions(reviewId));
            // Every side, the empty content included, must have been uploaded under its MD5 name.
            foreach (string content in new[] { "a2", "a", "b", "", "old" })
                Assert.Equal(content, File.ReadAllText(Path.Combine(mWorkspace.Root, "content", Md5(content))));
        }

        [Fact]
        public void ReviewsOnlyTheChangesetsOwnChanges()
        {
            string reviewId = RunToReview("--changeset", "3");

            // Only the deletion of old.c, none of changeset 2's changes.
            Assert.Equal(new[] { "3 bob /old.c DELETED " + Md5("") + " " + Md5("old") }, Versions(reviewId));
        }

        [Fact]
        public void AddsToAnExistingReviewOnly()
        {
            string reviewId = RunToReview("--changeset", "2");
            // The same id comes back, and the review then holds changeset 2's two versions plus
            // changeset 3's one.
            Assert.Equal(reviewId, RunToReview("--changeset", "3", "--review", reviewId));
            Assert.Equal(3, Versions(reviewId).Length);

            // A review id the server doesn't know makes the client fail with the server's message.
            AssertFails(CONF, "Command 'ReviewService.addFiles' failed:" + Environment.NewLine + "  [1] Unknown review 999",
                        "--changeset", "3", "--review", "999");
        }

        [Fact]
        public void TitlesTheReview()
        {
            string reviewId = RunToReview("--changeset", "2", "--title", "Fix the parser");

            Assert.Equal("Fix the parser", (string)Review(reviewId)["title"]);
        }

        [Fact]
        public void LogsInWithTheConfiguredPasswordOnly()
        {
            // Only the password line contains secret, so only it changes.
            AssertFails(CONF.Replace("secret", "wrong"),
                        "Command 'SessionService.getLoginTicket' failed:" + Environment.NewLine + "  [1] Invalid login or password",
                        "--changeset", "2");

            string confPath = Path.Combine(mWorkspace.Root, ".config", "codecollaboratorclient", "codecollaborator.conf");
            // No password, no server, and no file at all, which Run gives for null.
            foreach (string conf in new[] { "login=ann\nserver={0}", "login=ann\npassword=secret", null })
                AssertFails(conf, "Set server, login and password in " + confPath, "--changeset", "2");
        }

        [Fact]
        public void RejectsWrongCommandLines()
        {
            // In order: no arguments, both flags, a flag without a value, a non-numeric changeset
            // and an unknown flag; RemoveEmptyEntries turns the empty string into an empty array.
            foreach (string args in new[] { "", "--branch /main/task001 --changeset 2", "--branch", "--changeset two", "--changeset 2 --reviews 1" })
                AssertFails(CONF, "usage: CodeCollaboratorClient (--branch <branch name> | --changeset <changeset id>)",
                            args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void StopsOnWhatItCannotFind()
        {
            AssertFails(CONF, "Branch '/main/none' not found", "--branch", "/main/none");
            AssertFails(CONF, "Changeset 9 not found", "--changeset", "9");

            string repository = Path.Combine(mWorkspace.Root, "ws", "repository.json");
            // Hiding repository.json makes the workspace unreadable; the finally block restores it
            // because later tests share the fixture.
            File.Move(repository, repository + ".away");
            try
            {
                AssertFails(CONF, "ws is not a workspace: it has no repository.json", "--changeset", "2");
            }
            finally
            {
                File.Move(repository + ".away", repository);
            }
        }

        void AssertFails(string conf, string message, params string[] args)
        {
            (int exitCode, string output) = Run(conf, args);
            Assert.Equal(1, exitCode);
            Assert.Contains(message, output);
        }

        string RunToReview(params string[] args)
        {
            (int exitCode, string output) = Run(CONF, args);
            Assert.Equal(0, exitCode);
            // The review id is whatever follows the phrase Added contents to review ID in the
            // output.
            return output.Split("Added contents to review ID ")[1].Trim();
        }

        /// <summary>
        /// Runs the program in the workspace, with HOME holding the given configuration; {0} in it
        /// stands for the server's URL.
        /// </summary>
        (int, string) Run(string conf, params string[] args)
        {
            string confDir = Path.Combine(mWorkspace.Root, ".config", "codecollaboratorclient");
            Directory.CreateDirectory(confDir);
            // Deleted first, so a null configuration leaves no file from an earlier run.
            File.Delete(Path.Combine(confDir, "codecollaborator.conf"));
            if (conf != null)
                File.WriteAllText(Path.Combine(confDir, "codecollaborator.conf"), string.Format(conf, mWorkspace.Url));
            // Points the home folder at Root, where the tests expect the configuration under
            // .config/codecollaboratorclient.
            Environment.SetEnvironmentVariable("HOME", mWorkspace.Root);
            Directory.SetCurrentDirectory(Path.Combine(mWorkspace.Root, "ws"));

            StringWriter output = new StringWriter();
            // Standard output and error go to one writer, so a message is found whichever stream
            // carried it; neither is restored afterwards.
            Console.SetOut(output);
            Console.SetError(output);
            int exitCode = Program.Main(args);
            return (exitCode, output.ToString());
        }

        JObject Review(string reviewId)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(mWorkspace.Root, "review-" + reviewId + ".json")));
        }

        string[] Versions(string reviewId)
        {
            // Flattens each version to changeset id, author, path, action, MD5 and base MD5,
            // separated by spaces, changelist by changelist.
            return Review(reviewId)["changelists"].SelectMany(changelist => changelist["versions"].Select(version => string.Format("{0} {1} {2} {3} {4} {5}",
                changelist["commitInfo"]["scmId"], changelist["commitInfo"]["author"], version["scmPath"],
                version["action"], version["md5"], version["baseVersion"]["md5"]))).ToArray();
        }

        static string Md5(string content)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(content)));
        }

        const string CONF = "server={0}\nlogin=ann\npassword=secret";

        readonly Workspace mWorkspace;
    }
}
