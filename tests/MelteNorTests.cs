using System;
using System.Runtime.InteropServices;
using EvtaRio;
using Midas;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives MelteNor as a COM client does, against the stand-in server: Set_Appserver,
    /// ProgramLogin, then the call. Each test has a server of its own, since Mono's listener
    /// drops a new connection that comes from the client port of a session it has not yet closed.
    /// </summary>
    public class MelteNorTests : IDisposable
    {
        readonly Servidor servidor = new Servidor();
        readonly MelteNor gateway = new MelteNor();
        /// <summary>
        /// Both fields hold the same gateway, so tests log in through cliente and call through
        /// proveedor on that session.
        /// </summary>
        readonly IMelteNor cliente;
        readonly IAppServer proveedor;

        public MelteNorTests()
        {
            cliente = gateway;
            proveedor = gateway;
        }

        /// <summary>
        /// The gateway is disposed while its server still runs, then the server is killed unless it
        /// already exited.
        /// </summary>
        public void Dispose()
        {
            gateway.Dispose();
            servidor.Dispose();
        }

        [Fact]
        public void ConectaYCierra()
        {
            servidor.Conectar(cliente);
            gateway.Dispose();
            // After Dispose, calls are expected to fail as COMException; the class's Dispose later
            // disposes the gateway again.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLogin()
        {
            object dataOut;
            string error;
            // Set_Appserver alone, without Conectar, so the logins below are the only ones on the
            // session.
            cliente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            // An empty password gives code 1 and the server's error text, passed back in error.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("User and password are required", error);
        }

        [Fact]
        public void LeeDatosDelProveedor()
        {
            servidor.Conectar(cliente);
            int errores;
            object owner = null;
            proveedor.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, 0, out errores, ref owner);

            int recsOut;
            object parametros = new object[] { "x" };
            Assert.Equal(new byte[] { 1, 2, 3 }, proveedor.AS_GetRecords("clientes", -1, out recsOut, 0, "todos", ref parametros, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Equal("todos(x)", owner);
            Assert.Equal("", parametros);
            Assert.Contains("clientes", ((string)proveedor.AS_GetProviderNames()).Split(','));
            Assert.Equal("clientes", proveedor.AS_GetParams("clientes", ref owner));
            Assert.Equal("a,b", proveedor.AS_DataRequest("clientes", new object[] { "a", "b" }));
            Assert.Equal("fila", proveedor.AS_RowRequest("clientes", "fila", 0, ref owner));
        }

        [Fact]
        public void EscribeDatosDelProveedor()
        {
            servidor.Conectar(cliente);
            int errores;
            object owner = null;
            // The server returns null; the test expects DBNull.Value in its place.
            Assert.Equal(DBNull.Value, proveedor.AS_ApplyUpdates("pedidos", new byte[] { 9 }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = null;
            proveedor.AS_Execute("pedidos", "borrar", ref parametros, ref owner);
            Assert.Equal("borrar", parametros);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            servidor.Conectar(cliente);
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic()
        {
            servidor.Conectar(cliente);
            object dataOut;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void EjecutarSQL()
        {
            servidor.Conectar(cliente);
            object dataOut;
            string error;
            // One item counted, and the session's company appended, null since AsignaEmpresa was
            // never called.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1", null }, dataOut);
        }

        [Fact]
        public void PathsYSalidasDelPrograma()
        {
            servidor.Conectar(cliente);
            object dataOut;
            cliente.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "/programas", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/programas/NOM01", "/programas/NOM02" }, dataOut);
            cliente.ActualizarSalidas("NOM01");
            // The server prints the exit on its standard output, which Imprimio reads for up to
            // five seconds a line.
            Assert.True(servidor.Imprimio("exit recorded for program NOM01"));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            servidor.Conectar(cliente);
            object dataOut;
            string error;
            // The company is held per session on the server, so Progreso on this session appends
            // EMP1.
            cliente.AsignaEmpresa(new object[] { "EMP1" });
            cliente.Progreso(new object[] { "lote" }, out dataOut, out error);
            Assert.Equal(new object[] { "lote", "EMP1" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            servidor.Conectar(cliente);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ProcesaArchivosYSigueElProgreso()
        {
            servidor.Conectar(cliente);
            object dataOut;
            string error;
            // Both calls count the items and append the null company.
            Assert.Equal(1, cliente.ProcesarArchivos(new object[] { "a.txt" }, out dataOut, out error));
            Assert.Equal(new object[] { "a.txt", null }, dataOut);
            Assert.Equal(1, cliente.Progreso(new object[] { "a.txt" }, out dataOut, out error));
            Assert.Equal(new object[] { "a.txt", null }, dataOut);
        }

        [Fact]
        public void FaultDelServicioLlegaComoCOMException()
        {
            servidor.Conectar(cliente);
            object parametros = null, owner = null;
            // An empty CommandText makes the server throw a FaultException, expected here as a
            // COMException with the fault's text.
            COMException e = Assert.Throws<COMException>(() => proveedor.AS_Execute("pedidos", "", ref parametros, ref owner));
            Assert.Equal("CommandText is empty for provider pedidos", e.Message);
        }

        [Fact]
        public void NormalizaEntradasInofensivas()
        {
            servidor.Conectar(cliente);
            object dataOut;
            // The server counts and echoes an array, so DBNull.Value is expected to reach it as
            // one empty string.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal("", proveedor.AS_DataRequest("clientes", DBNull.Value));
            int recsOut;
            object parametros = DBNull.Value, owner = null;
            // A null CommandText would make the server's Trim throw; the expected () means command
            // and parameters arrive empty, and RecsOut is 0 as nothing was stored under this
            // provider.
            proveedor.AS_GetRecords("inexistente", -1, out recsOut, 0, null, ref parametros, ref owner);
            Assert.Equal(0, recsOut);
            Assert.Equal("()", owner);
        }
    }

    /// <summary>
    /// Each test has a server of its own, killed or restarted between calls.
    /// </summary>
    public class ReconexionTests : IDisposable
    {
        readonly Servidor servidor = new Servidor();
        readonly MelteNor gateway = new MelteNor();

        public void Dispose()
        {
            gateway.Dispose();
            servidor.Dispose();
        }

        [Fact]
        public void ReintentaTrasReconectarYVolverALoguear()
        {
            servidor.Conectar(gateway);
            // Reiniciar starts a new process on the same port, so the new session has no user.
            servidor.Reiniciar();
            object dataOut;
            string error;
            // The call still succeeds, so the gateway is expected to reconnect, log in again and
            // retry.
            Assert.Equal(1, gateway.Progreso(new object[] { "a.txt" }, out dataOut, out error));
            Assert.Equal(new object[] { "a.txt", null }, dataOut);
        }

        /// <summary>
        /// Generic never retries. The writes don't retry on a timeout, since the server may
        /// already have run them.
        /// </summary>
        [Fact]
        public void NoReintentanTrasUnTimeout()
        {
            object dataOut, owner = null;
            string error;
            int errores;
            Action[] llamadas =
            {
                () => gateway.Generic(new object[] { "a" }, out dataOut),
                () => gateway.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error),
                () => gateway.AS_ApplyUpdates("pedidos", new byte[] { 9 }, 0, out errores, ref owner),
            };
            foreach (Action llamada in llamadas)
            {
                // Each round logs in on the server the previous round restarted, then restarts it
                // again.
                servidor.Conectar(gateway);
                servidor.Reiniciar();
                COMException e = Assert.Throws<COMException>(llamada);
                // Only the start, the timeout's type name, and the fixed closing text of the
                // message are checked.
                Assert.StartsWith("System.TimeoutException", e.Message);
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
            }
        }

        [Fact]
        public void ReloginRechazadoLanzaCOMException()
        {
            servidor.Conectar(gateway);
            object dataOut;
            string error;
            // This login is rejected; the relogin after the restart is expected to repeat these
            // credentials and fail the same way.
            gateway.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error);
            servidor.Reiniciar();
            COMException e = Assert.Throws<COMException>(() => gateway.Progreso(new object[] { "a" }, out dataOut, out error));
            Assert.Equal("User and password are required", e.Message);
        }

        [Fact]
        public void LoginSinServidorDevuelveCero()
        {
            // After a first call, Mono's channel to a killed server times out at once.
            servidor.Conectar(gateway);
            servidor.Detener();
            object dataOut;
            string error;
            // Code 0 also means a successful login and dataOut is the integer 0; only the error
            // text shows the timeout.
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Equal("The operation has timed out.", error);
        }
    }
}
