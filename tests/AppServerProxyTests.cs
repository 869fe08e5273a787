/*
 * Starts one AppServerHost on a fixed local port, held in a static field with user ana registered,
 * and drives AppServerProxy instances against it over net.tcp. The helpers open and log in proxies
 * and wrap EjecutarSQL, AS_Execute and AS_GetRecords, asserting success codes so the tests can
 * focus on results. Server faults are expected to reach the tests as COMException. The server's
 * SQLite database is shared by all sessions and survives Stop and Start, so most tests create
 * their own table.
 */
using AppServer;
using AppServerClient;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives AppServerProxy against the stand-in of the application server hosted in this process.
    /// </summary>
    public class AppServerProxyTests
    {
        const string Port = "18711";
        static readonly AppServerHost Host = StartHost();
        /// <summary>
        /// Passed by ref as OwnerData to every AS_ call. xUnit makes a new class instance per test,
        /// so each test gets its own field.
        /// </summary>
        object owner;

        static AppServerHost StartHost()
        {
            // The user has to be registered before any proxy logs in. Users is static, so this
            // also holds for any other host in the process.
            AppServerHost.Users["ana"] = "secreta";
            var host = new AppServerHost(int.Parse(Port));
            host.Start();
            return host;
        }

        static AppServerProxy Connect()
        {
            var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", Port);
            return proxy;
        }

        static AppServerProxy LoggedIn()
        {
            var proxy = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            return proxy;
        }

        /// <summary>
        /// The first element is the SQL and the rest are its positional arguments. On success, each
        /// row comes back as one tab-joined string.
        /// </summary>
        static object[] Sql(AppServerProxy proxy, params object[] sqlAndArgs)
        {
            object rows;
            string error;
            Assert.Equal(0, proxy.EjecutarSQL(sqlAndArgs, out rows, out error));
            return (object[])rows;
        }

        /// <summary>
        /// Returns what the call wrote back into Params. The server puts the affected-row count
        /// there, which is why the update in WriteCalls expects 2.
        /// </summary>
        object Execute(AppServerProxy proxy, string table, string sql, object args)
        {
            proxy.AS_Execute(table, sql, ref args, ref owner);
            return args;
        }

        string GetRecords(AppServerProxy proxy, string table, int count, string sql, ref object args)
        {
            int recsOut;
            var rows = (string)proxy.AS_GetRecords(table, count, out recsOut, 0, sql, ref args, ref owner);
            // An empty result has to count as zero rows here, because splitting "" still yields
            // one element.
            Assert.Equal(rows == "" ? 0 : rows.Split('\n').Length, recsOut);
            return rows;
        }

        [Fact]
        public void ProgramLogin_AnswersByThePair()
        {
            using (var proxy = Connect())
            {
                object dataOut;
                string error;
                // A wrong password answers 1 with the server's text. The same proxy can still log
                // in afterwards.
                Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
                Assert.Equal("Usuario o contraseña incorrectos", error);
                Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);
                Assert.Equal("", error);
                // Client and server run on the same machine, so the server date must be within a
                // minute of the local clock.
                Assert.True((DateTime.Now - proxy.BuscarFechaServidor()).Duration() < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void CallBeforeLogin_EndsInTheServerFault()
        {
            using (var proxy = Connect())
            {
                // Without a login the server faults, and the proxy raises COMException carrying
                // the fault's text.
                var ex = Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
                Assert.Equal("No hay una sesión abierta, por favor ingrese primero", ex.Message);
            }
        }

        [Fact]
        public void ReadCalls_ReturnProviderData()
        {
            using (var proxy = LoggedIn())
            {
                Execute(proxy, "Lectura", "create table Lectura (nombre text, edad integer)", "");
                Execute(proxy, "Lectura", "insert into Lectura values ('a', 1), ('b', 2), ('c', 3)", "");
                Assert.Contains("Lectura", ((string)proxy.AS_GetProviderNames()).Split(','));
                object args = new object[] { 1, "c" };
                // edad > 1 keeps b (2) and c (3), and nombre <> 'c' drops c, so only b is left.
                // The server also records the arguments as "1\tc" for AS_GetParams.
                Assert.Equal("b", GetRecords(proxy, "Lectura", -1, "select nombre from Lectura where edad > ? and nombre <> ?", ref args));
                Assert.Equal("1\tc", proxy.AS_GetParams("Lectura", ref owner));
                // Row 2 is the second inserted row, so its fields come back tab-joined as "b\t2".
                Assert.Equal("b\t2", proxy.AS_RowRequest("Lectura", 2, 0, ref owner));
                Assert.Equal("x\ty", proxy.AS_DataRequest("Lectura", new object[] { "x", "y" }));
            }
        }

        [Fact]
        public void GetRecords_SendsNullAndDBNullAsEmptyWrapsOneValueAndClearsParams()
        {
            using (var proxy = LoggedIn())
            {
                Execute(proxy, "Reglas", "create table Reglas (n integer)", "");
                Execute(proxy, "Reglas", "insert into Reglas values (1), (2), (3)", "");
                // DBNull arguments with null SQL read the whole table. Count 2 trims rows 1, 2, 3
                // down to "1\n2". Params comes back as "" and the recorded params as "".
                object args = DBNull.Value;
                Assert.Equal("1\n2", GetRecords(proxy, "Reglas", 2, null, ref args));
                Assert.Equal("", args);
                Assert.Equal("", proxy.AS_GetParams("Reglas", ref owner));
                // A single non-array value is sent as one argument: n >= 2 gives "2\n3", and the
                // recorded params are "2".
                args = 2;
                Assert.Equal("2\n3", GetRecords(proxy, "Reglas", -1, "select n from Reglas where n >= ?", ref args));
                Assert.Equal("", args);
                Assert.Equal("2", proxy.AS_GetParams("Reglas", ref owner));
            }
        }

        [Fact]
        public void WriteCalls_StoreRowsAndCountErrors()
        {
            using (var proxy = LoggedIn())
            {
                Execute(proxy, "Escritura", "create table Escritura (nombre text unique, edad integer)", "");
                int errors;
                // With no errors the server returns null, which reaches the client as
                // DBNull.Value.
                Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("Escritura", "a\t1\nb\t2", 0, out errors, ref owner));
                Assert.Equal(0, errors);
                // Each line is inserted on its own, so the duplicate a fails on the unique
                // constraint and counts as one error, while c is still stored.
                Assert.Contains("UNIQUE", (string)proxy.AS_ApplyUpdates("Escritura", "a\t1\nc\t3", 0, out errors, ref owner));
                Assert.Equal(1, errors);
                // edad < 3 matches a (1) and b (2) but not c (3), so two rows change. That is why
                // a and b read back as 11 and 12.
                Assert.Equal(2, Execute(proxy, "Escritura", "update Escritura set edad = edad + 10 where edad < ?", 3));
                object args = "";
                Assert.Equal("a\t11\nb\t12\nc\t3", GetRecords(proxy, "Escritura", -1, "", ref args));
            }
        }

        [Fact]
        public void SqlError_ReachesTheClientWithSqliteText()
        {
            using (var proxy = LoggedIn())
            {
                object args = "";
                // AS_GetRecords surfaces the SQL error as an exception. EjecutarSQL instead
                // returns 1 with the same text in its error output.
                var ex = Assert.Throws<COMException>(() => GetRecords(proxy, "NoExiste", -1, "", ref args));
                Assert.Contains("no such table", ex.Message);
                object rows;
                string error;
                Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select * from NoExiste" }, out rows, out error));
                Assert.Contains("no such table", error);
            }
        }

        [Fact]
        public void CustomCalls_WriteBitacoraAndReadProgramPaths()
        {
            using (var proxy = LoggedIn())
            {
                proxy.ActualizarSalidas("P01");
                proxy.AsignaEmpresa(new object[] { "E1", "Norte" });
                // GenerarRMT returns the new Bitacora id. This relies on the two earlier log rows
                // taking the ids just before it, with no other insert in between.
                int id = proxy.GenerarRMT(new object[] { "h1", "h2" });
                Assert.Equal(new object[] { "ActualizarSalidas\tP01", "AsignaEmpresa\tE1\tNorte", "GenerarRMT\th1\th2" },
                    Sql(proxy, "select operacion, datos from Bitacora where id between ? and ? order by id", id - 2, id));
                Sql(proxy, "insert into Programas values (?, ?)", "P01", "C:\\prog\\p01.exe");
                object paths;
                proxy.BuscarPathProgramaArreglo(new object[] { "P01", "P99" }, "", "A", "ana", out paths);
                // A code with no row in Programas yields "" in its position.
                Assert.Equal(new object[] { "C:\\prog\\p01.exe", "" }, (object[])paths);
            }
        }

        [Fact]
        public void Generic_EchoesItsInputAndSendsDBNullAsEmpty()
        {
            using (var proxy = LoggedIn())
            {
                object dataOut;
                Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
                Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
                // A DBNull input arrives at the server as a single empty string, so the echo has
                // length 1.
                Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void Timeout_IsReportedAndTheWriteIsNotSentAgain()
        {
            using (AppServerProxy updates = LoggedIn(), sql = LoggedIn())
            {
                Sql(sql, "create table Demora (n integer)");
                foreach (var proxy in new[] { updates, sql })
                {
                    // Reads the proxy's private channel field "com" and cuts its operation timeout
                    // to 500 ms. The calls then give up well before the 2000 ms that the database
                    // lock is held below.
                    var channel = (IContextChannel)typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
                    channel.OperationTimeout = TimeSpan.FromMilliseconds(500);
                }
                Task update, insert;
                // The server waits on its database while the test holds it, so both calls time out
                // and run only once the test lets go.
                lock (typeof(AppServerHost).GetField("Db").GetValue(null))
                {
                    int errors;
                    update = Task.Run(() => Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("Demora", "1", 0, out errors, ref owner)));
                    insert = Task.Run(() => Assert.Throws<COMException>(() => Sql(sql, "insert into Demora values (?)", 2)));
                    Thread.Sleep(2000);
                }
                // Both client calls have already failed, yet the server still runs them once the
                // lock is free. SpinUntil waits up to 5 s for both rows to appear.
                Task.WaitAll(update, insert);
                SpinWait.SpinUntil(() => Sql(sql, "select n from Demora").Length >= 2, TimeSpan.FromSeconds(5));
                // Exactly one row each shows that neither write was sent twice after the timeout.
                Assert.Equal(new object[] { "1", "2" }, Sql(sql, "select n from Demora order by n"));
            }
        }

        [Fact]
        public void AfterRestart_RetryingCallsReconnectAndTheOthersFail()
        {
            using (AppServerProxy records = LoggedIn(), execute = LoggedIn(), sql = LoggedIn(), generic = LoggedIn())
            {
                Sql(sql, "create table Reinicio (n integer)");
                Sql(sql, "insert into Reinicio values (?)", 7);
                // Stop aborts every open session, and Start opens a new ServiceHost on the same
                // port. The static database keeps the row 7 written above.
                Host.Stop();
                Host.Start();
                object args = "";
                // After the restart this call still succeeds and reads the row written before it.
                Assert.Equal("7", GetRecords(records, "Reinicio", -1, "", ref args));
                Assert.Throws<COMException>(() => Execute(execute, "Reinicio", "delete from Reinicio", ""));
                // Under Mono the dropped session ends in a TimeoutException, so EjecutarSQL
                // reconnects without running the statement again.
                Assert.Throws<COMException>(() => Sql(sql, "select n from Reinicio"));
                // The failed call left the proxy working again, so the same query now succeeds.
                Assert.Equal(new object[] { "7" }, Sql(sql, "select n from Reinicio"));
                object dataOut;
                var ex = Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out dataOut));
                // The proxy's error text ends with the message asking the user to log in again.
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
        }
    }
}
