using System;
using System.Configuration;
using System.Data;

using Dormenia.Common.Entities;
using Dormenia.DataAccess;

namespace DataAccessExample
{
    /// <summary>
    /// Dormenia.DataAccess as the desktop uses it: makes an account through CommandsManager on the
    /// direct path (unless its login is taken), lists it back, and signs it in through GarvaRix.
    /// Usage: mono DataAccessExample.exe [login] [password]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string login = args.Length > 0 ? args[0] : "example";
            string password = args.Length > 1 ? args[1] : "secret";
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            servicesettings.WCFServiceIP = ConfigurationManager.AppSettings["wcfserviceip"];
            CommandsManager commandsManager = new CommandsManager();

            if (commandsManager.CheckAccountUserNameIsExist(connectString, 0, "", login, 0) == 0)
            {
                // not type 1: the super administrator's type name is read from WPF resources
                commandsManager.InsertNewAccount(connectString, 0, "", new Account { AccountTypeID = 2, Login = login, Password = password, FnameLang1 = "Example", LnameLang1 = "User" });
                Console.WriteLine("Account made: " + login);
            }
            foreach (Account account in commandsManager.GetAllAccounts(connectString, 0, ""))
            {
                if (account.Login == login)
                    Console.WriteLine("Listed: " + account.ID + " " + account.Login + " " + account.FnameLang1 + " " + account.LnameLang1);
            }

            DataTable status = commandsManager.IsValidLogin("", login, password);
            Console.WriteLine("Sign-in through GarvaRix: " + status.Rows[0]["Status"]);
            if (status.Rows[0]["Status"].ToString() == "Valid User")
            {
                int userId = commandsManager.UserId("", login, password);
                Console.WriteLine("User id " + userId + ": " + commandsManager.UserFullName("", userId));
            }
        }
    }
}
