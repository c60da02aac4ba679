using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmMaperBD.Tests
{
    /// <summary>
    /// xUnit builds one StandIn for the whole class and passes it to each test's constructor, so
    /// every test talks to the same server process.
    /// </summary>
    public class KNmMaperTests : IClassFixture<StandIn>
    {
        private readonly StandIn server;
        /// <summary>
        /// These fields are targets for out and ref arguments, and xUnit makes a new instance for
        /// each test, so their values do not carry over between tests.
        /// </summary>
        private object dataOut;
        private string error;
        private object ownerData;
        private int count;

        public KNmMaperTests(StandIn server)
        {
            this.server = server;
        }

        internal static KNmMaper LoggedIn(string port)
        {
            KNmMaper maper = new KNmMaper();
            maper.Set_Appserver("localhost", port);
            object dataOut;
            string error;
            Assert.Equal(0, maper.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return maper;
        }

        [Fact]
        public void ProgramLoginReturnsTheUserAndRefusesAnEmptyPassword()
        {
            using (KNmMaper maper = new KNmMaper())
            {
                maper.Set_Appserver("localhost", this.server.Port);
                // An empty password gives 1 and a non-empty error, and the same client can still
                // log in on its next try, after which the user name is the only output element.
                Assert.Equal(1, maper.ProgramLogin(new object[] { "ana", "" }, out this.dataOut, out this.error));
                Assert.NotEmpty(this.error);
                Assert.Equal(0, maper.ProgramLogin(new object[] { "ana", "secreto" }, out this.dataOut, out this.error));
                Assert.Equal(new object[] { "ana" }, (object[])this.dataOut);
            }
        }

        [Fact]
        public void ProvidersKeepRowsAndParams()
        {
            using (KNmMaper maper = LoggedIn(this.server.Port))
            {
                Assert.Equal(DBNull.Value, maper.AS_ApplyUpdates("Clientes", new object[] { "1;Ana", "2;Luis" }, -1, out this.count, ref this.ownerData));
                // A null CommandText and a single, non-array Params are accepted; Params comes back as "".
                object parameters = "ciudad";
                // A Count of 1 keeps only the first stored row, so only the row added first comes
                // back and RecsOut is 1.
                object records = maper.AS_GetRecords("Clientes", 1, out this.count, 0, null, ref parameters, ref this.ownerData);
                Assert.Equal(new object[] { "1;Ana" }, (object[])records);
                Assert.Equal(1, this.count);
                Assert.Equal("", parameters);
                // Provider names come back joined by commas, so the result is split before the
                // check.
                Assert.Contains("Clientes", ((string)maper.AS_GetProviderNames()).Split(','));

                parameters = new object[] { "Bogota", 5 };
                maper.AS_Execute("Clientes", "select * from clientes where ciudad = :p1", ref parameters, ref this.ownerData);
                Assert.Equal(new object[] { "Bogota", 5 }, (object[])maper.AS_GetParams("Clientes", ref this.ownerData));
            }
        }

        [Fact]
        public void RequestsComeBackWithDBNullSentAsOneEmptyString()
        {
            using (KNmMaper maper = LoggedIn(this.server.Port))
            {
                // DBNull.Value goes out as a one-element array holding an empty string, which
                // AS_DataRequest echoes, while AS_RowRequest echoes a plain string unchanged.
                Assert.Equal(new object[] { "" }, (object[])maper.AS_DataRequest("Clientes", DBNull.Value));
                Assert.Equal("1;Ana", maper.AS_RowRequest("Clientes", "1;Ana", 0, ref this.ownerData));
            }
        }

        [Fact]
        public void SessionKeepsCompanyAndExitedPrograms()
        {
            using (KNmMaper maper = LoggedIn(this.server.Port))
            {
                // The company and the exited programs are kept in the per-session service
                // instance, so only later calls of this client see them.
                maper.AsignaEmpresa(new object[] { "E01" });
                maper.ActualizarSalidas("NM001");
                // Generic answers the user, the company and the exited codes joined by commas,
                // followed by the input. DBNull.Value arrives as {""}, so the count is 1 and the
                // last element is the empty string.
                Assert.Equal(1, maper.Generic(DBNull.Value, out this.dataOut));
                Assert.Equal(new object[] { "ana", "E01", "NM001", "" }, (object[])this.dataOut);
                // The path is built as company/code?params&user type&user code, so E01 and NM002
                // give E01/NM002?p&A&ana.
                maper.BuscarPathProgramaArreglo(new object[] { "NM002" }, "p", "A", "ana", out this.dataOut);
                Assert.Equal(new object[] { "E01/NM002?p&A&ana" }, (object[])this.dataOut);
            }
        }

        [Fact]
        public void ServerAnswersDateRmtAndSql()
        {
            using (KNmMaper maper = LoggedIn(this.server.Port))
            {
                Assert.InRange(maper.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                // GenerarRMT returns the number of input elements. EjecutarSQL treats the first
                // element as the statement and returns the rest, here {7} with a count of 1.
                Assert.Equal(2, maper.GenerarRMT(new object[] { "NM001", "2026" }));
                Assert.Equal(1, maper.EjecutarSQL(new object[] { "update empleados set sueldo = ?", 7 }, out this.dataOut, out this.error));
                Assert.Equal(new object[] { 7 }, (object[])this.dataOut);
            }
        }

        [Fact]
        public void ServerFaultArrivesAsComExceptionWithItsMessage()
        {
            using (KNmMaper maper = new KNmMaper())
            {
                maper.Set_Appserver("localhost", this.server.Port);
                COMException ex = Assert.Throws<COMException>(() => maper.AS_GetProviderNames());
                Assert.Contains("AS_GetProviderNames", ex.Message);
            }
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmMaper maper = LoggedIn(this.server.Port);
            maper.Dispose();
            // After Dispose, any further call is expected to fail with COMException.
            Assert.Throws<COMException>(() => maper.Generic(DBNull.Value, out this.dataOut));
        }
    }

    /// <summary>
    /// This class runs its own StandIn instead of the class fixture, because it kills and restarts
    /// the server process.
    /// </summary>
    public class ReconnectTests
    {
        [Fact]
        public void AfterARestartRetryingMembersLogInAgainAndTheOthersFail()
        {
            object dataOut;
            string error;
            object ownerData = null;
            object parameters = DBNull.Value;
            int count;
            using (StandIn server = new StandIn())
            {
                // maper makes no call while the server is down, while faulted does, and both
                // sessions are lost when the process is killed.
                KNmMaper maper = KNmMaperTests.LoggedIn(server.Port);
                KNmMaper faulted = KNmMaperTests.LoggedIn(server.Port);
                server.Stop();

                // Generic is expected to fail instead of retrying, with a message that begins with
                // System.ServiceModel. and ends with a fixed request to log in again.
                COMException ex = Assert.Throws<COMException>(() => faulted.Generic(DBNull.Value, out dataOut));
                Assert.StartsWith("System.ServiceModel.", ex.Message);
                Assert.EndsWith("por favor ingrese nuevamente", ex.Message);
                // With the server still down, ProgramLogin is expected to return 0 and still fill
                // error.
                Assert.Equal(0, faulted.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.NotEmpty(error);
                // The channel is faulted now, so it is aborted rather than closed.
                faulted.Dispose();

                // Start reuses the same port, and the new process begins with empty rows, so
                // Nomina holds only the single row written next. A non-array Delta is stored as
                // one row.
                server.Start();
                using (KNmMaper other = KNmMaperTests.LoggedIn(server.Port))
                {
                    other.AS_ApplyUpdates("Nomina", "1;Ana", -1, out count, ref ownerData);
                }
                Assert.Equal(new object[] { "1;Ana" }, (object[])maper.AS_GetRecords("Nomina", -1, out count, 0, "", ref parameters, ref ownerData));
                maper.Dispose();
            }
        }
    }
}
