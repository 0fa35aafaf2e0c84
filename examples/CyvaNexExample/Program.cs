using System;

using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;

namespace CyvaNexExample
{
    /// <summary>
    /// CyvaNex as the mobile app's web API uses it: asks for a one-time code of a key with the key's
    /// serial number and PIN (CyvaNexManager.RequestCGSCode) and prints the reply.
    /// Usage: mono CyvaNexExample.exe [key serial number] [PIN]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string serialNumber = args.Length > 0 ? args[0] : "CGS-0001";
            string pin = args.Length > 1 ? args[1] : "1234";

            RequestCGSCodeResultExt result = new CyvaNexManager().RequestCGSCode((int)EnumCodeType._8H, serialNumber, pin);
            Console.WriteLine("Result: " + result.RequestResult);
            Console.WriteLine("Reply: " + result.Description);
            if (result.RequestResult == EnumRequestResult.RequestSuccess)
                Console.WriteLine("Code " + result.CGSCode + " for " + result.FirstName + " " + result.LastName + ", " + result.RemainingTime + " left");
        }
    }
}
