/*
 * Exposes the database connection string read from the application settings.
 */
using System.Web;
using System.Web.UI;
using System.Configuration;
using System.Data.SqlClient;

namespace EvmeRen.Data {
public class wcfDBconnection
{
	public wcfDBconnection()
	{
		
	}
    public static string connectionString
    {
        get
        {
            // Returns null if no "ConnectionString" key exists in appSettings.
            return ConfigurationManager.AppSettings["ConnectionString"];
        }
    }

}
}
