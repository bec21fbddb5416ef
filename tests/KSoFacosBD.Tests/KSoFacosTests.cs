using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KSoFacosServer;
using Xunit;

namespace KSoFacosBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in server on its own port and database file. It ends the host
    /// with Close: on Mono, Abort may race the listener's accept and end the test process.
    /// </summary>
    public class KSoFacosTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName leaves an empty file, so the server finds no tables and builds them from
        /// its schema.sql resource; each test therefore starts from the same seeded data.
        /// </summary>
        private readonly string archivo = Path.GetTempFileName();
        private readonly int puerto;
        private Servidor servidor;
        private readonly KSoFacos facos = new KSoFacos();
        private object dueno;

        public KSoFacosTests()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the server can bind that port next.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = Servidor.Iniciar(puerto, archivo);
            facos.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            servidor.Close();
            File.Delete(archivo);
        }

        private int Entrar(string clave, out object datos, out string error)
        {
            return facos.ProgramLogin(new object[] { "ADMIN", clave }, out datos, out error);
        }

        private void Entrar()
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar("admin", out datos, out error));
        }

        /// <summary>
        /// Asserts the 0 return, so a failing statement fails the test here; in the returned
        /// packet, element 0 holds the column names, which makes Length one more than the row
        /// count.
        /// </summary>
        private object[] Sql(string sql)
        {
            object salida;
            string error;
            Assert.Equal(0, facos.EjecutarSQL(new object[] { sql }, out salida, out error));
            return (object[])salida;
        }

        private object[] Registros(int cuantos, string sql, object parametros, out int filas)
        {
            return (object[])facos.AS_GetRecords("EMPLEADOS", cuantos, out filas, 0, sql, ref parametros, ref dueno);
        }

        /// <summary>
        /// Keeps the port and the database file, so data written earlier survives while the
        /// sessions on the old host are lost.
        /// </summary>
        private void Reiniciar()
        {
            servidor.Close();
            servidor = Servidor.Iniciar(puerto, archivo);
        }

        /// <summary>
        /// Runs llamada while another thread holds the server's connection for a second and the
        /// channel waits 300 ms, so it times out on the client while the server still has it.
        /// Then it waits for the server and logs in again, as the client does.
        /// </summary>
        private Exception Lenta(Action llamada)
        {
            var ocupada = new ManualResetEvent(false);
            // Takes the same lock that Servicio's Correr takes, so a server call that touches the
            // database waits behind it.
            var otro = new Thread(() => { lock (servidor.Conexion) { ocupada.Set(); Thread.Sleep(1000); } });
            otro.Start();
            // Waits until the lock is held; otherwise the call could finish before the server is
            // blocked.
            ocupada.WaitOne();
            // Reaches the client's private channel field by name; if that field is renamed,
            // GetField gives null and this line throws NullReferenceException.
            var canal = (IContextChannel)typeof(KSoFacos).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(facos);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(300);
            // The client gives up after 300 ms, while the lock is still held for about 700 ms
            // more.
            Exception error = Record.Exception(llamada);
            // Once the lock is released, the server runs the call that the client has already
            // abandoned.
            otro.Join();
            Reiniciar();
            facos.Set_Appserver("localhost", puerto.ToString());
            Entrar();
            return error;
        }

        [Fact]
        public void ProgramLoginDaElNombreOElError()
        {
            object datos;
            string error;
            Assert.Equal(1, Entrar("mala", out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, Entrar("admin", out datos, out error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, datos);
        }

        [Fact]
        public void ProveedoresYSusParametros()
        {
            Entrar();
            Assert.Equal(new object[] { "EMPLEADOS", "EMPRESAS", "PROGRAMAS", "RMT", "SALIDAS", "USUARIOS" }, facos.AS_GetProviderNames());
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "EMPRESA" }, facos.AS_GetParams("EMPLEADOS", ref dueno));
        }

        [Fact]
        public void LecturaDeRegistros()
        {
            Entrar();
            int filas;
            object parametros = DBNull.Value;
            object[] todos = (object[])facos.AS_GetRecords("EMPLEADOS", -1, out filas, 0, null, ref parametros, ref dueno);
            Assert.Equal(3, filas);
            Assert.Equal(new object[] { "E3", "Juan Rios", "02" }, todos[3]);
            // The DBNull passed in comes back as an empty string, which the server's AS_GetRecords
            // drops from the values it binds.
            Assert.Equal("", parametros);
            // Count 2 gives the header plus two rows, because the server's loop stops once the
            // packet holds max + 1 elements.
            Assert.Equal(3, Registros(2, null, DBNull.Value, out filas).Length);
            Assert.Equal(2, filas);
            object[] fila = (object[])facos.AS_RowRequest("EMPLEADOS", new object[] { "E2" }, 0, ref dueno);
            Assert.Equal(new object[] { "E2", "Marta Gil", "01" }, fila[1]);
            // DBNull asks for the count of all rows; SQLite's COUNT comes back as a long, hence
            // 3L.
            Assert.Equal(3L, facos.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void ApplyUpdatesYExecuteEscriben()
        {
            Entrar();
            int errores, filas;
            object delta = new object[] { new object[] { "CODIGO", "NOMBRE", "EMPRESA" }, new object[] { "E9", "Nuevo", "02" } };
            // The server returns null when no row failed, and through the client that arrives as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, facos.AS_ApplyUpdates("EMPLEADOS", delta, 0, out errores, ref dueno));
            const string nombre = "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = @p1";
            Assert.Equal(new object[] { "Nuevo" }, Registros(-1, nombre, new object[] { "E9" }, out filas)[1]);
            object parametros = new object[] { "Cambiado", "E9" };
            facos.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = @p1 WHERE CODIGO = @p2", ref parametros, ref dueno);
            Assert.Equal(new object[] { "Cambiado" }, Registros(-1, nombre, new object[] { "E9" }, out filas)[1]);
            object rmt = new object[] { new object[] { "USUARIO", "DATOS" }, new object[] { "ADMIN", "una vez" } };
            Assert.IsType<COMException>(Lenta(() => facos.AS_ApplyUpdates("RMT", rmt, 0, out errores, ref dueno)));
            // Length 2 is the header plus one row, so the timed-out write ran once on the server
            // and was not sent again.
            Assert.Equal(2, Sql("SELECT * FROM RMT WHERE DATOS = 'una vez'").Length);
        }

        [Fact]
        public void EjecutarSQLDaLasFilasOElError()
        {
            Entrar();
            Assert.Equal(new object[] { "Empresa Principal" }, Sql("SELECT NOMBRE FROM EMPRESAS ORDER BY CODIGO")[1]);
            object salida;
            string error;
            // An SQL error is not thrown: the server catches it and returns 1, with SQLite's
            // message in error.
            Assert.Equal(1, facos.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out salida, out error));
            Assert.Contains("no such table: NADA", error);
            // The timeout raises COMException inside Sql before its own assert is reached; the
            // next line checks that the insert ran exactly once.
            Assert.IsType<COMException>(Lenta(() => Sql("INSERT INTO SALIDAS (PROGRAMA) VALUES ('UNA VEZ')")));
            Assert.Equal(2, Sql("SELECT * FROM SALIDAS WHERE PROGRAMA = 'UNA VEZ'").Length);
        }

        [Fact]
        public void GenericConArgumentos()
        {
            Entrar();
            object salida;
            // Values after the SQL are bound as @p1, @p2, ...; the return value is the row count,
            // and salida[2] is the second row after the header.
            Assert.Equal(2, facos.Generic(new object[] { "SELECT CODIGO FROM EMPLEADOS WHERE EMPRESA = @p1", "01" }, out salida));
            Assert.Equal(new object[] { "E2" }, ((object[])salida)[2]);
        }

        [Fact]
        public void FechaDelServidor()
        {
            Entrar();
            // The window is a minute either way, since the value comes from the server's clock at
            // the time of the call.
            Assert.InRange(facos.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RutasDeProgramasYSalidas()
        {
            Entrar();
            object rutas;
            facos.BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "", "", "ADMIN", out rutas);
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe", "" }, rutas);
            facos.ActualizarSalidas("NOMINA");
            Assert.Equal(new object[] { "NOMINA", "ADMIN" }, Sql("SELECT PROGRAMA, USUARIO FROM SALIDAS")[1]);
        }

        [Fact]
        public void GenerarRMTDaNumerosCrecientes()
        {
            Entrar();
            int primero = facos.GenerarRMT(new object[] { "a", 1 });
            Assert.True(facos.GenerarRMT(new object[] { "b" }) > primero);
            // The server joins the input values with "|", so { "a", 1 } is stored as "a|1".
            Assert.Equal(new object[] { "ADMIN", "a|1" }, Sql("SELECT USUARIO, DATOS FROM RMT WHERE NUMERO = " + primero)[1]);
        }

        [Fact]
        public void AsignaEmpresaConoceSoloLasEmpresas()
        {
            Entrar();
            facos.AsignaEmpresa(new object[] { "02" });
            Assert.Equal("Empresa desconocida: 99", Assert.Throws<COMException>(() => facos.AsignaEmpresa(new object[] { "99" })).Message);
        }

        [Fact]
        public void ReconectaYRepiteElLogin()
        {
            Entrar();
            // No login follows the restart, so the call below succeeds only if the client
            // reconnects and logs in again by itself.
            Reiniciar();
            int filas;
            Registros(-1, null, DBNull.Value, out filas);
            Assert.Equal(3, filas);
        }

        [Fact]
        public void SiElLoginRepetidoFallaLaLlamadaDaSuTexto()
        {
            Entrar();
            // Changing the password before the restart makes the client's repeated login fail.
            Sql("UPDATE USUARIOS SET CLAVE = 'otra' WHERE CODIGO = 'ADMIN'");
            Reiniciar();
            int filas;
            Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(() => Registros(-1, null, DBNull.Value, out filas)).Message);
        }

        [Fact]
        public void DisposeLiberaElCanal()
        {
            Entrar();
            facos.Dispose();
            Assert.Throws<COMException>(() => facos.BuscarFechaServidor());
        }

        [Fact]
        public void LlamadaAntesDelLoginDaElTextoDelServidor()
        {
            // Without ProgramLogin, the server's session check faults, and its text reaches the
            // client.
            Assert.Equal("La sesión no ha iniciado: llame primero a ProgramLogin", Assert.Throws<COMException>(() => facos.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void ValorQueNoEsArregloNiDBNullDaInvalidCast()
        {
            object salida;
            // A value that is neither an object[] nor DBNull gives InvalidCastException, not the
            // COMException that server faults give.
            Assert.Throws<InvalidCastException>(() => facos.Generic("SELECT 1", out salida));
            Assert.Throws<InvalidCastException>(() => facos.AS_DataRequest("EMPLEADOS", 5));
        }

        [Fact]
        public void SinServidorElLoginDevuelveCeroYLasDemasDanCOMException()
        {
            Entrar();
            var otro = new KSoFacos();
            otro.Set_Appserver("localhost", puerto.ToString());
            Assert.Throws<COMException>(() => otro.BuscarFechaServidor());
            servidor.Close();
            object datos;
            string error;
            // With the server closed, ProgramLogin still returns 0 and reports the timeout only
            // through error.
            Assert.Equal(0, Entrar("admin", out datos, out error));
            Assert.Equal("The operation has timed out.", error);
            // The second client's call now fails with a COMException whose text joins the
            // timeout's type name and a fixed message.
            Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                Assert.Throws<COMException>(() => otro.BuscarFechaServidor()).Message);
        }
    }
}
