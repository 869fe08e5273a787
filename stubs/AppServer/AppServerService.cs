// Stand-in for the application server's service: each operation does its work on the shared
// SQLite database of AppServerHost. Rows travel as text: fields joined by tabs, rows by newlines.
using AppServerClient.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        string user;
        int changed;
        readonly Dictionary<string, string> lastParams = new Dictionary<string, string>();

        /// <summary>
        /// Runs sql with args as its positional parameters and returns its rows, each tab-joined.
        /// An SQL error becomes a fault with SQLite's text.
        /// </summary>
        List<string> Query(string sql, IEnumerable<object> args)
        {
            RequireLogin();
            var rows = new List<string>();
            lock (AppServerHost.Db)
            {
                try
                {
                    using (var cmd = new SqliteCommand(sql, AppServerHost.Db))
                    {
                        foreach (object arg in args)
                        {
                            cmd.Parameters.Add(new SqliteParameter { Value = arg });
                        }
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var fields = new object[reader.FieldCount];
                                reader.GetValues(fields);
                                rows.Add(string.Join("\t", fields));
                            }
                            reader.Close();
                            changed = reader.RecordsAffected;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
            return rows;
        }

        void RequireLogin()
        {
            if (user == null)
            {
                throw new FaultException("No hay una sesión abierta, por favor ingrese primero");
            }
        }

        static string Table(string providerName)
        {
            return "\"" + providerName.Replace("\"", "\"\"") + "\"";
        }

        int Log(string operation, string data)
        {
            return int.Parse(Query("insert into Bitacora (operacion, datos) values (?, ?); select last_insert_rowid()", new object[] { operation, data })[0]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            var errors = new List<string>();
            foreach (string line in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split('\t');
                try
                {
                    Query("insert into " + Table(ProviderName) + " values (" + string.Join(", ", fields.Select(f => "?")) + ")", fields);
                }
                catch (FaultException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lastParams[ProviderName] = string.Join("\t", Params);
            List<string> rows = Query(CommandText == "" ? "select * from " + Table(ProviderName) : CommandText, Params);
            if (Count != -1 && rows.Count > Count)
            {
                rows.RemoveRange(Count, rows.Count - Count);
            }
            RecsOut = rows.Count;
            return string.Join("\n", rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("select name from sqlite_master where type = 'table'", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            string result;
            return lastParams.TryGetValue(ProviderName, out result) ? result : "";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return string.Join("\n", Query("select * from " + Table(ProviderName) + " where rowid = ?", new[] { Row }));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] args = Params as object[] ?? new[] { Params };
            lastParams[ProviderName] = string.Join("\t", args);
            Query(CommandText, args);
            Params = changed;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (AppServerHost.Users.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o contraseña incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => Query("select ruta from Programas where codigo = ?", new[] { code }).FirstOrDefault() ?? "").ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Log("GenerarRMT", string.Join("\t", pDataIN));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", string.Join("\t", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
