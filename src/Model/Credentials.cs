/*
 * Holds a login with either a password read from configuration or a ticket returned by a login
 * command, and turns them into command arguments or a cookie header. A password-based instance
 * builds the login command; a ticket-based one builds the authenticate command and the cookie.
 * Fields start empty, so an unset field is sent as an empty string.
 */
using System.Collections.Generic;

namespace CodeCollaboratorClient.Model
{
    class Credentials
    {
        internal string Login { get { return mLogin; } }

        internal static Credentials BuildFromConfiguration(Configuration configuration)
        {
            if (configuration == null)
                return null;

            string login = configuration.GetValue("login");
            string password = configuration.GetValue("password");

            // Both values must be present; a missing or empty one yields null rather than a
            // partial instance.
            if (string.IsNullOrEmpty(login) ||
                string.IsNullOrEmpty(password))
                return null;

            return new Credentials()
            {
                mLogin = login,
                mPassword = password
            };
        }

        internal static Credentials BuildFromLoginResult(string login, CommandResult loginResult)
        {
            string ticket;
            // Returns null when the result lacks a "loginTicket" value; assumes Values itself is
            // set.
            if (!loginResult.Values.TryGetValue(LOGIN_RESULT_KEY, out ticket))
                return null;

            return new Credentials()
            {
                mLogin = login,
                mTicket = ticket
            };
        }

        internal Dictionary<string, object> BuildLoginCommandArgs()
        {
            return new Dictionary<string, object>()
            {
                { "login", mLogin },
                { "password", Codice.Utils.CryptoServices.GetDecryptedPassword(mPassword) }
            };
        }

        internal Dictionary<string, object> BuildAuthenticateCommandArgs()
        {
            return new Dictionary<string, object>()
            {
                { "login", mLogin },
                { "ticket", mTicket }
            };
        }

        internal string GetCookieHeader()
        {
            return string.Format("Cookie: CodeCollaboratorLogin={0}; CodeCollaboratorTicketId={1}",
                                 mLogin, mTicket ?? string.Empty);
        }

        const string LOGIN_RESULT_KEY = "loginTicket";

        string mLogin = string.Empty;
        string mPassword = string.Empty;
        string mTicket = string.Empty;
    }
}
