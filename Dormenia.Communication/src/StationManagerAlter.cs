/*
 * Stores a new IP address through CommandsManager.AddNewIp, using the connection string from the
 * ConnectString app setting; any failure is rethrown to the caller.
 */
using System;
using System.Configuration;
using Dormenia.DataAccess;

namespace Dormenia.Communication
{
    public class StationManagerAlter
    {
        public void InsertNewIP(string NewIPAddr)
        {
            string connectionString = ConfigurationManager.AppSettings["ConnectString"];

            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.AddNewIp(connectionString, 1, NewIPAddr);
            }
            catch (Exception error)
            {
                throw error;
            }
        }
    }
}
