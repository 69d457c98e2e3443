// Stand-in for the ODBC Driver 17 for SQL Server installer (msodbcsql.msi):
// it registers the driver the way ConsoleApp1 looks it up, and nothing more.
using System;
using Microsoft.Win32;

namespace msodbcsql
{
    internal class Program
    {
        static void Main(string[] args)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers"))
            {
                key.SetValue("ODBC Driver 17 for SQL Server", "Installed");
            }
            Console.WriteLine("ODBC Driver 17 for SQL Server installed (stand-in).");
        }
    }
}
