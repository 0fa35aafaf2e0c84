using System;

using Dormenia.Common;

namespace CommonExample
{
    /// <summary>
    /// Dormenia.Common as a caller uses it: a password's MD5 as the login sends it, and this machine's
    /// CPU and disk ids, by which a station is known.
    /// Usage: mono CommonExample.exe [password]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string password = args.Length > 0 ? args[0] : "secret";

            Console.WriteLine("MD5 of the password: " + FunctionFactory.GetMD5_32(password, "ASCII"));
            Console.WriteLine("CPU id: " + CpuHelper.GetCupID());
            Console.WriteLine("Disk id: " + DiskDriveHelper.GetHddSerialNumber());
        }
    }
}
