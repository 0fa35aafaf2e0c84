using System.Data;
using Dormenia.DataAccess;
using System.Configuration;


namespace Dormenia.Communication
{
    /// <summary>
    /// Every lookup reads the "ConnectString" app setting again and creates a new CommandsManager.
    /// A change to that setting therefore takes effect on the next call.
    /// </summary>
    public class LoginHelper
    {

        /// <summary>
        /// This class never sets this field, so callers have to fill it in themselves.
        /// </summary>
        public string ClientLang = string.Empty;
        /// <summary>
        /// User id and Password checking
        /// </summary>
        /// <param name="username">user id</param>
        /// <param name="password">password</param>
        /// <returns>Data table with user information</returns>
        public DataTable isValidUser(string username, string password)
        {
            DataTable dr = new DataTable();
            string connetionStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager s = new CommandsManager();
            dr = s.IsValidLogin(connetionStr, username, password);
            return dr;

        }

        /// <summary>
        /// Returns the specific user id for the given user name and password
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <returns>user id</returns>
        public int userID(string username, string password)
        {
            string connetionStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager s = new CommandsManager();
            int userId = s.UserId(connetionStr, username, password);
            return userId;

        }

        /// <summary>
        /// Returns the Full name for login user
        /// </summary>
        /// <param name="userId">user id of Login User</param>
        /// <returns>Full name of Login user</returns>
        public string userFullName(int userId)
        {
            string connetionStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager s = new CommandsManager();
            string userName = s.UserFullName(connetionStr, userId);
            return userName;
        }

        /// <summary>
        /// Returns the Client id which login user belongs.
        /// </summary>
        /// <param name="userId">User id of login user</param>
        /// <returns>Client id of login user.</returns>
        public int GetClientId(int userId)
        {
            string connetionStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager s = new CommandsManager();
            int ClientId = s.UserClientId(connetionStr, userId);
            return ClientId;
        }

        /// <summary>
        /// Returns the language set for a client. The client ID is the value GetClientId returns.
        /// </summary>
        public string GetLanuage(int ClientId)
        {
            string connetionStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager s = new CommandsManager();
            string lang = s.GetLanguage(connetionStr, ClientId);
            return lang;
        }

        /// <summary>
        /// 登录时获取系统的语言设置的函数。
        /// </summary>
        /// <returns></returns>
        public string GetLanguageOnLogin()
        {
            string connetionStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager s = new CommandsManager();
            string lang = s.GetLangOnLogin(connetionStr);
            return lang;
        }

    }
}
