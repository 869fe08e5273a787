using AppServerClient;
using System;

namespace Example
{
    /// <summary>
    /// Does what a COM client does: connect, log in and ask for the server's date.
    /// Usage: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            using (var proxy = new AppServerProxy())
            {
                proxy.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                if (result == 0)
                {
                    Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
                }
            }
        }
    }
}
