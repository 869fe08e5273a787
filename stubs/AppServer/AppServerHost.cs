// Stand-in for the application server, which can't be had: it serves IAppServerService (the
// contract file of src/) over net.tcp on this machine, with one service object per session and
// one SQLite database in memory that all sessions share.
using AppServerClient.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    public class AppServerHost
    {
        /// <summary>
        /// Lives as long as the process, so the data outlasts a restart of the host.
        /// </summary>
        public static readonly SqliteConnection Db = OpenDatabase();
        /// <summary>
        /// The user and password pairs that ProgramLogin accepts.
        /// </summary>
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        readonly Uri address;
        ServiceHost host;

        public AppServerHost(int port)
        {
            address = new Uri("net.tcp://localhost:" + port + "/");
        }

        public void Start()
        {
            host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
        }

        /// <summary>
        /// Drops every open session at once, as a server that goes down does.
        /// </summary>
        public void Stop()
        {
            host.Abort();
        }

        static SqliteConnection OpenDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var cmd = new SqliteCommand("create table Bitacora (id integer primary key, operacion text, datos text); create table Programas (codigo text primary key, ruta text)", db))
            {
                cmd.ExecuteNonQuery();
            }
            return db;
        }

        /// <summary>
        /// Usage: AppServer.exe PORT USER=PASSWORD [USER=PASSWORD ...]
        /// </summary>
        static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new[] { '=' }, 2);
                Users[pair[0]] = pair[1];
            }
            var server = new AppServerHost(int.Parse(args[0]));
            server.Start();
            Console.WriteLine("Servidor de aplicaciones escuchando en " + server.address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
