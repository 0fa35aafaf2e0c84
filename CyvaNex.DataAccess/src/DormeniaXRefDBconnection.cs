/*
 * Reads the ConnectString appSettings entry on every access and returns null if that entry is
 * missing.
 */
using System.Configuration;

public class DormeniaXRefDBconnection
{
	public DormeniaXRefDBconnection()
	{

	}
    public static string connectionString
    {
        get { return ConfigurationManager.AppSettings["ConnectString"]; }
    }
}
