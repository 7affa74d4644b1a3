/*
 * Runs the whole job: console logging, API initialisation, command-line parsing, and loading the
 * server and credentials from the configuration file. It then logs in and creates or extends a
 * review, setting its title when asked. The login ticket becomes one authenticate command that is
 * handed to each later call. Any exception ends the run with its message on standard error and
 * exit code 1, and success returns 0.
 */
using System;
using System.Reflection;

using CodeCollaboratorClient.Model;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace CodeCollaboratorClient
{
    static class Program
    {
        internal static int Main(string[] args)
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()),
                                        new ConsoleAppender() { Layout = new PatternLayout("%message%newline") });
            try
            {
                // Runs before argument parsing, so a failing initialisation reports its own
                // message, not the usage text.
                PlasticApi.Init();

                Args clientArgs = Args.Parse(args);
                if (clientArgs == null)
                {
                    Console.Error.WriteLine(Args.USAGE);
                    return 1;
                }

                string configPath = PlasticApi.GetConfigFilePath(CONFIG_FILE);
                Configuration configuration = Configuration.Load(configPath);
                Credentials credentials = Credentials.BuildFromConfiguration(configuration);
                // A missing server and missing credentials give the same message and exit code 1.
                if (credentials == null || string.IsNullOrEmpty(configuration.GetValue("server")))
                {
                    Console.Error.WriteLine("Set server, login and password in {0}, one key=value a line", configPath);
                    return 1;
                }

                CommandRunner cmdRunner = new CommandRunner(configuration.GetValue("server"));
                // The credentials are replaced by the ticket-based ones, and only those build the
                // authenticate command.
                credentials = LogIn(credentials, cmdRunner);
                Command authCommand = new Command()
                {
                    Name = "SessionService.authenticate",
                    Args = credentials.BuildAuthenticateCommandArgs()
                };

                string reviewId = ReviewCreator.CreateReview(clientArgs, credentials, authCommand, cmdRunner);
                if (clientArgs.Title != null)
                    ReviewEditor.EditTitle(reviewId, clientArgs.Title, authCommand, cmdRunner);

                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Trades the configured password for a login ticket.
        /// </summary>
        static Credentials LogIn(Credentials credentials, CommandRunner cmdRunner)
        {
            Command loginCmd = new Command()
            {
                Name = "SessionService.getLoginTicket",
                Args = credentials.BuildLoginCommandArgs()
            };

            CommandResult[] results = cmdRunner.Run(loginCmd);
            ReviewCreator.ProcessErrors(results, loginCmd);

            Credentials result = Credentials.BuildFromLoginResult(credentials.Login, results[0]);
            // A result without a ticket throws, which Main turns into exit code 1.
            if (result == null)
                throw new Exception("The server gave no login ticket");

            return result;
        }

        const string CONFIG_FILE = "codecollaborator.conf";
    }
}
