/*
 * Static holder for the signed-in session, shared across the whole application domain. It holds
 * the user's name, password, id, full name, client id, client language and a program id, plus two
 * flags. Nothing here resets these values: each keeps its last assignment, and before any
 * assignment it holds the type default (null, 0 or false). Any code that reads them relies on the
 * login step having set them first.
 */
namespace Dormenia.Common.Entities
{
    public static class Login
    {
        static string userName;

        static string Password;
        static int loggedInUserId;
        static string fnameLname;
        static int clientId;
        static string clientLang;
        static long progId;
        public static string UserName
        {
            get { return Login.userName; }
            set { Login.userName = value; }
        }

        /// <summary>
        /// The lowercase property wraps the capitalised static field, the reverse of the naming
        /// used by the other members.
        /// </summary>
        public static string password
        {
            get { return Login.Password; }
            set { Login.Password = value; }
        }

        public static int LoggedInUserId
        {
            get { return loggedInUserId; }
            set { loggedInUserId = value; }
        }

        public static string FnameLname
        {
            get { return Login.fnameLname; }
            set { Login.fnameLname = value; }
        }
        public static int ClientId
        {
            get { return Login.clientId; }
            set { Login.clientId = value; }
        }
        public static string ClientLang
        {
            get { return Login.clientLang; }
            set { Login.clientLang = value; }
        }
        public static long ProgId
        {
            get { return Login.progId; }
            set { Login.progId = value; }
        }

        /// <summary>
        /// Public mutable flags rather than properties; they start false and change only when other
        /// code assigns them.
        /// </summary>
        public static bool isLockInit = false;
        public static bool isLockCommandPick = false;

    }
}
