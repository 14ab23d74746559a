/*
 * Tests KAcPaesc against the server process that AppServerFixture starts, one process shared by
 * every test in the class. Each test builds its own client, so each gets its own server session
 * with its own login, company and providers. One test restarts that shared process, which ends
 * every open session on it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KAcPaescBD.Tests
{
    public class KAcPaescTests : IClassFixture<AppServerFixture>
    {
        private readonly AppServerFixture server;

        public KAcPaescTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A port argument lets a test aim the client at a port where nothing listens.
        /// </summary>
        private KAcPaesc Connect(string port = null)
        {
            var client = new KAcPaesc();
            client.Set_Appserver("localhost", port ?? server.Port);
            return client;
        }

        private KAcPaesc LoggedIn(string user = "ana")
        {
            var client = Connect();
            // The server accepts any non-empty user and password, so "secret" always logs in.
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "secret" }, out _, out _));
            return client;
        }

        [Fact]
        public void SetAppserverOpensOneSessionPerClient()
        {
            using var first = LoggedIn();
            using var second = Connect();
            Assert.Equal(1, first.GenerarRMT(new object[] { "a" }));
            // The second client has its own session without a login, so the server's "No login"
            // fault reaches the caller as a COMException.
            Assert.Throws<COMException>(() => second.GenerarRMT(new object[] { "a" }));
        }

        [Fact]
        public void ProgramLoginReturnsTheServersDataOrItsRefusal()
        {
            using var client = Connect();
            // An empty password makes the server return 1 together with its refusal text.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out _, out string refusal));
            Assert.NotEmpty(refusal);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out object data, out string error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLoginOnUnreachableServerReturnsZeroWithTheError()
        {
            using var client = Connect(AppServerFixture.FreePort());
            // With nothing listening, the client returns 0, not 1, and puts the connection error
            // in the error text.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out _, out string error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            using var client = Connect();
            // Client and server run on the same machine, so the one-minute margin only needs to
            // cover call latency.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenericSendsTheArrayAndTurnsDBNullIntoEmptyString()
        {
            using var client = LoggedIn();
            Assert.Equal(2, client.Generic(new object[] { "x", 5 }, out object data));
            Assert.Equal(new object[] { "x", 5 }, data);
            // DBNull.Value goes out as a one-element array holding "", and the server echoes it
            // back, so the count is 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void EjecutarSQLRunsOnTheServerAndReportsItsError()
        {
            using var client = LoggedIn();
            // The server answers {company, sql}. Before AsignaEmpresa the company is still unset,
            // so only index 1 is checked.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1", 7 }, out object data, out _));
            Assert.Equal("select 1", ((object[])data)[1]);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AsignaEmpresaSetsTheSessionsCompany()
        {
            using var client = LoggedIn();
            // The server keeps only element 0 as the company, so "x" has no effect.
            client.AsignaEmpresa(new object[] { "acme", "x" });
            client.EjecutarSQL(new object[] { "select 1" }, out object data, out _);
            Assert.Equal(new object[] { "acme", "select 1" }, data);
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsAPathPerProgram()
        {
            using var client = LoggedIn();
            client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out object data);
            // Each program code becomes "programas/" + code + ".exe " + the parameter string.
            Assert.Equal(new object[] { "programas/P1.exe -x", "programas/P2.exe -x" }, data);
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            using var client = LoggedIn("luis");
            client.ActualizarSalidas("P9");
            // The server prints this line to standard output, and the fixture reads that output
            // asynchronously, so the test polls for up to five seconds.
            Assert.True(SpinWait.SpinUntil(() => server.Output.Contains("exit of luis: P9"), 5000));
        }

        [Fact]
        public void GenerarRMTSendsTheItems()
        {
            using var client = LoggedIn();
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void ProviderWritesApplyUpdatesAndExecute()
        {
            using var client = LoggedIn();
            object owner = null;
            // The server returns null here, and the client is expected to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clients", new object[] { "r1", "r2" }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            object parameters = "";
            client.AS_Execute("clients", "delete", ref parameters, ref owner);
            Assert.Equal("delete", parameters);
        }

        [Fact]
        public void ProviderReadsReturnTheWrittenRows()
        {
            using var client = LoggedIn();
            object owner = null;
            client.AS_ApplyUpdates("orders", new object[] { "r1", "r2", "r3" }, 0, out _, ref owner);
            // Providers are per session, so the "clients" provider written by another test is not
            // listed here.
            Assert.Equal("orders", client.AS_GetProviderNames());
            Assert.Equal(3, client.AS_GetParams("orders", ref owner));
            object parameters = DBNull.Value;
            // A Count of 2 takes only the first two of the three rows. The test also expects the
            // DBNull.Value parameters to come back as "".
            Assert.Equal(new object[] { "r1", "r2" }, client.AS_GetRecords("orders", 2, out int count, 0, null, ref parameters, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
            // The row number is a zero-based index, so 1 selects "r2".
            Assert.Equal("r2", client.AS_RowRequest("orders", 1, 0, ref owner));
            Assert.Equal(new object[] { "d", 1 }, client.AS_DataRequest("orders", new object[] { "d", 1 }));
        }

        [Fact]
        public void ServerFaultBecomesCOMExceptionWithItsMessage()
        {
            using var client = LoggedIn();
            object owner = null;
            var e = Assert.Throws<COMException>(() => client.AS_GetParams("missing", ref owner));
            Assert.Equal("Unknown provider missing", e.Message);
        }

        [Fact]
        public void ReconnectReplaysTheLoginWhereTheCodeRetries()
        {
            using var retrying = LoggedIn();
            using var plain = LoggedIn();
            // Restarting the process drops every session and every login on the server, while the
            // port stays the same.
            server.Stop();
            server.Start();
            // After the restart the server faults any call made without a login, so this success
            // shows that EjecutarSQL logged in again before retrying.
            Assert.Equal(0, retrying.EjecutarSQL(new object[] { "select 2" }, out object data, out _));
            Assert.Equal("select 2", ((object[])data)[1]);
            // BuscarFechaServidor needs no login on the server, yet this call still fails with the
            // client's inactivity message, so it does not retry.
            var e = Assert.Throws<COMException>(() => plain.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void DisposeEndsTheSession()
        {
            var client = LoggedIn();
            client.Dispose();
            // Once disposed, the client reports its failure as a COMException whose message names
            // ObjectDisposedException.
            var e = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { "a" }));
            Assert.Contains("ObjectDisposedException", e.Message);
        }
    }
}
