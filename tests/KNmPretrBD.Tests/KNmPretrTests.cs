using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPretrBD;
using Xunit;

namespace KNmPretrBD.Tests
{
    /// <summary>
    /// Drives a real KNmPretr, as a COM client would, against the application server stand-in
    /// started in-process on a free loopback port.
    /// </summary>
    public class KNmPretrTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Dispose stops only the server that this
        /// test's Connect started.
        /// </summary>
        private TcpListener server;
        private object ownerData;

        public void Dispose() => server?.Stop();

        private KNmPretr Connect(int idleSeconds = 600, bool login = true)
        {
            server = AppServer.Program.Start("localhost:0", idleSeconds, AppContext.BaseDirectory);
            KNmPretr pretr = new KNmPretr();
            pretr.Set_Appserver("localhost:" + ((IPEndPoint)server.LocalEndpoint).Port, "KNmPretrWCF");
            if (login)
                Assert.Equal(0, pretr.ProgramLogin(new object[] { "ana" }, out _, out _));
            return pretr;
        }

        /// <summary>Makes the channel's next call time out while the server is still at it.</summary>
        private static void ShortenTimeout(KNmPretr pretr)
        {
            // If the private field com is renamed, GetField returns null and the test fails with a
            // NullReferenceException.
            object channel = typeof(KNmPretr).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pretr);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void ProgramLogin_AnswersTheUserOrAnError()
        {
            KNmPretr pretr = Connect(login: false);
            Assert.Equal(0, pretr.ProgramLogin(new object[] { "ana" }, out object dataOut, out _));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal(1, pretr.ProgramLogin(new object[] { "" }, out _, out string error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQL_RunsWithParametersAndReportsErrors()
        {
            KNmPretr pretr = Connect();
            Assert.Equal(0, pretr.EjecutarSQL(new object[] { "CREATE TABLE t (a, b); INSERT INTO t VALUES (?1, ?2)", 7, "x" }, out _, out _));
            Assert.Equal(0, pretr.EjecutarSQL(new object[] { "SELECT a, b FROM t" }, out object rows, out _));
            // SQLite hands integers back as long, hence 7L for the 7 that was sent.
            Assert.Equal(new object[] { new object[] { 7L, "x" } }, rows);
            Assert.Equal(1, pretr.EjecutarSQL(new object[] { "SELECT FROM nowhere" }, out _, out string error));
            // A SqliteException comes back as return value 1 with its message, not as a thrown
            // exception.
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_ApplyUpdates_RowsComeBackThroughAS_GetRecords()
        {
            KNmPretr pretr = Connect();
            pretr.EjecutarSQL(new object[] { "CREATE TABLE t (a, b)" }, out _, out _);
            object rows = new object[] { new object[] { 1, "x" }, new object[] { 2, "y" } };
            Assert.Equal(DBNull.Value, pretr.AS_ApplyUpdates("t", rows, -1, out int errors, ref ownerData));
            Assert.Equal(0, errors);

            object parameters = DBNull.Value;
            object records = pretr.AS_GetRecords("t", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 2L, "y" } }, records);
            Assert.Equal(2, recsOut);

            parameters = 2;
            // The parameter 2 binds ?1, so only the row (2, y) has a >= 2.
            records = pretr.AS_GetRecords("t", 1, out recsOut, 0, "SELECT b FROM t WHERE a >= ?1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "y" } }, records);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_Execute_TableAppearsWithItsColumns()
        {
            KNmPretr pretr = Connect();
            object parameters = new object[0];
            pretr.AS_Execute("", "CREATE TABLE clientes (codigo, nombre)", ref parameters, ref ownerData);
            Assert.Contains("clientes", ((string)pretr.AS_GetProviderNames()).Split('\n'));
            Assert.Equal(new object[] { "codigo", "nombre" }, pretr.AS_GetParams("clientes", ref ownerData));
        }

        [Fact]
        public void AS_RowRequestAndAS_DataRequest_GiveBackWhatTheySent()
        {
            KNmPretr pretr = Connect();
            Assert.Equal("fila", pretr.AS_RowRequest("t", "fila", 0, ref ownerData));
            Assert.Equal(new object[] { 1, "a" }, pretr.AS_DataRequest("t", new object[] { 1, "a" }));
            Assert.Equal(new object[] { "" }, pretr.AS_DataRequest("t", DBNull.Value));
        }

        [Fact]
        public void Generic_SendsDataAndDBNullAsEmptyString()
        {
            KNmPretr pretr = Connect();
            Assert.Equal(2, pretr.Generic(new object[] { 1, "a" }, out object dataOut));
            Assert.Equal(new object[] { 1, "a" }, dataOut);
            // Generic returns the length of the array it got, so 1 means DBNull.Value went over as
            // a one-element array.
            Assert.Equal(1, pretr.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void ServerCalls_CompleteAndReportABadCast()
        {
            KNmPretr pretr = Connect();
            Assert.InRange(pretr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            pretr.ActualizarSalidas("P1");
            pretr.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(3, pretr.GenerarRMT(new object[] { 1, 2, 3 }));
            // A string where an object[] is expected must fail as a COMException whose message
            // names InvalidCastException.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => pretr.GenerarRMT("P1")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesPathsOfExistingFiles()
        {
            KNmPretr pretr = Connect();
            pretr.BuscarPathProgramaArreglo(new object[] { "KNmPretrBD.dll", "missing.exe" }, "", "", "", out object paths);
            Assert.Equal(new object[] { Path.Combine(AppContext.BaseDirectory, "KNmPretrBD.dll"), "" }, paths);
        }

        [Fact]
        public void IdleSession_ReconnectsWithLoginReplayed_ButGenericReportsInactivity()
        {
            // With a one-second idle limit, the server drops the connection during each two-second
            // sleep below.
            KNmPretr pretr = Connect(idleSeconds: 1);
            pretr.EjecutarSQL(new object[] { "CREATE TABLE t (a); INSERT INTO t VALUES (1)" }, out _, out _);
            Thread.Sleep(2000);
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => pretr.Generic(new object[] { 1 }, out _)).Message);
            object parameters = "";
            pretr.AS_GetRecords("t", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Thread.Sleep(2000);
            // This needs a user on a new session, so it shows the login was replayed. The row
            // outlives the session because all sessions share one in-memory store.
            Assert.Equal(0, pretr.EjecutarSQL(new object[] { "SELECT a FROM t" }, out object rows, out _));
            Assert.Equal(new object[] { new object[] { 1L } }, rows);
        }

        [Fact]
        public void Failures_ArriveAsCOMExceptions()
        {
            Assert.Throws<COMException>(() => new KNmPretr().GenerarRMT(new object[0]));
            KNmPretr pretr = Connect(login: false);
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => pretr.Generic(new object[] { 1 }, out _)).Message);
            pretr.ProgramLogin(new object[] { "ana" }, out _, out _);
            pretr.Dispose();
            Assert.Throws<COMException>(() => pretr.Generic(new object[] { 1 }, out _));
        }

        [Fact]
        public void TimedOutWrites_AreReportedAndNotSentAgain()
        {
            KNmPretr pretr = Connect();
            // n holds 1 to 400, and the trigger's three-way cross join counts 400 × 400 × 400 =
            // 64,000,000 rows on every insert into t, so an insert runs long enough to outlast the
            // 200 ms timeout.
            pretr.EjecutarSQL(new object[] { "CREATE TABLE n (x); WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 400) INSERT INTO n SELECT x FROM c; " +
                "CREATE TABLE t (a); CREATE TRIGGER slow AFTER INSERT ON t BEGIN SELECT count(*) FROM n, n AS m, n AS o; END" }, out _, out _);
            ShortenTimeout(pretr);
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => pretr.EjecutarSQL(new object[] { "INSERT INTO t VALUES (1)" }, out _, out _)).Message);
            pretr.AS_GetProviderNames(); // reconnects the timed-out channel
            // The reconnect made a new channel, whose timeout has to be shortened again.
            ShortenTimeout(pretr);
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => pretr.AS_ApplyUpdates("t", new object[] { new object[] { 2 } }, -1, out _, ref ownerData)).Message);
            // Both timed-out writes finished on the server, so 1 and 2 each appear once; a resend
            // would have added a duplicate.
            Assert.Equal(0, pretr.EjecutarSQL(new object[] { "SELECT a FROM t" }, out object rows, out _));
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, rows);
        }
    }
}
