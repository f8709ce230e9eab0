/*
 * Exercises KNmPasyp against the in-process Servicio host over net.tcp on a free loopback port,
 * calling it the way the host program does. xUnit builds a new instance for each test, so each
 * test gets its own host and component, opened in the constructor and torn down in Dispose. The
 * SQLite database is a static in Servicio and outlives hosts and tests. For that reason each test
 * creates its own tables or filters by its own user name. Helpers wrap the login and SQL calls and
 * assert a zero result code. They also turn the XML row packages into column values.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPasypWCF;
using Xunit;

namespace KNmPasypBD.Tests
{
    // Each test opens the stand-in application server on a free port and drives KNmPasyp as the host does.
    public class KNmPasypTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the port is already chosen when
        /// the host opens on it.
        /// </summary>
        private readonly int puerto = PuertoLibre();
        private readonly KNmPasyp componente = new KNmPasyp();
        private ServiceHost host;
        /// <summary>
        /// This is passed by ref to every AS_ call that takes OwnerData; the tests never assign it.
        /// </summary>
        private object owner;

        public KNmPasypTests()
        {
            host = Servicio.Abrir(puerto);
            componente.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // The component is disposed while the host is still open, so its session release can
            // reach the server before Abort drops everything.
            componente.Dispose();
            host.Abort();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, and stopping the listener gives it back
        /// for the host. The port is only known to be free at the moment of the check.
        /// </summary>
        private static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        private int Entrar(string usuario, out object datos, out string error)
        {
            return componente.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        private void Entrar(string usuario)
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar(usuario, out datos, out error));
        }

        /// <summary>
        /// The first element is the statement and the rest are its positional parameters. The
        /// returned array holds the XML package at index 0 and the row count at index 1.
        /// </summary>
        private object[] Sql(params object[] sentencia)
        {
            object datos;
            string error;
            Assert.Equal(0, componente.EjecutarSQL(sentencia, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// Parses a package written by DataTable.WriteXml. If ReadXml finds no table, the result is
        /// an empty array. Values are turned to text with + "", so 5 gives "5" and null gives "".
        /// </summary>
        private static string[] Columna(object paquete, string columna)
        {
            var ds = new DataSet();
            ds.ReadXml(new StringReader((string)paquete));
            return ds.Tables.Count == 0 ? new string[0] : ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[columna] + "").ToArray();
        }

        /// <summary>
        /// Writes the delta in the same XML form that the server reads back with ReadXml.
        /// </summary>
        private static string Paquete(DataTable filas)
        {
            var texto = new StringWriter();
            filas.WriteXml(texto);
            return texto.ToString();
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioRechazaVacioYDevuelveErrorSinServidor()
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar("ana", out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, Entrar("", out datos, out error));
            Assert.Equal("El usuario es obligatorio", error);

            using (var sinServidor = new KNmPasyp())
            {
                sinServidor.Set_Appserver("localhost", PuertoLibre().ToString());
                // Against a port with no listener, the login still returns 0; the connection
                // failure shows up only in the error text.
                Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.Contains("refused", error);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Entrar("ana");
            // Client and server run on the same machine, so a window of one minute on either side
            // is enough.
            Assert.InRange(componente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LlamadaSinLogin_DevuelveComExceptionConElMensajeDelServidor()
        {
            // No ProgramLogin has been made, so the server's fault text becomes the COMException
            // message unchanged.
            var e = Assert.Throws<COMException>(() => componente.BuscarFechaServidor());
            Assert.Equal("La sesión no ha sido iniciada", e.Message);
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaConParametroYLee()
        {
            Entrar("ana");
            Sql("CREATE TABLE CLIENTES(id INTEGER PRIMARY KEY, nombre TEXT)");
            // The statement returns no rows, so index 1 holds the affected-row count: two inserted
            // rows give 2.
            Assert.Equal(2, Sql("INSERT INTO CLIENTES(nombre) VALUES (?), (?)", "Ana", "Luis")[1]);
            object[] leido = Sql("SELECT nombre FROM CLIENTES WHERE id > ? ORDER BY id", 0);
            Assert.Equal(new[] { "Ana", "Luis" }, Columna(leido[0], "nombre"));
            // For a query, the count is the number of rows read.
            Assert.Equal(2, leido[1]);

            object datos;
            string error;
            // A malformed statement is reported through result code 1 and the error text, not
            // thrown.
            Assert.Equal(1, componente.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Proveedor_LecturaDeRegistrosParametrosYFilas()
        {
            Entrar("ana");
            Sql("CREATE TABLE ARTICULOS(codigo TEXT, precio INTEGER)");
            Sql("INSERT INTO ARTICULOS VALUES ('A', 10), ('B', 20), ('C', 30)");
            Assert.Contains("ARTICULOS", ((string)componente.AS_GetProviderNames()).Split(','));

            int recs;
            object parametros = DBNull.Value;
            // A null command text reads the whole table, and Count 2 keeps only the first two
            // rows, A and B.
            object paquete = componente.AS_GetRecords("ARTICULOS", 2, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(new[] { "A", "B" }, Columna(paquete, "codigo"));
            parametros = new object[] { 15 };
            // Count -1 means no limit; of the prices 10, 20 and 30, only 20 and 30 are greater
            // than 15, giving B and C.
            paquete = componente.AS_GetRecords("ARTICULOS", -1, out recs, 0, "SELECT codigo FROM ARTICULOS WHERE precio > ?", ref parametros, ref owner);
            Assert.Equal(new[] { "B", "C" }, Columna(paquete, "codigo"));

            Assert.Equal("codigo,precio", componente.AS_GetParams("ARTICULOS", ref owner));
            // Row 2 is the rowid, and rowids follow insertion order, so it selects B.
            Assert.Equal(new[] { "B" }, Columna(componente.AS_RowRequest("ARTICULOS", 2, 0, ref owner), "codigo"));
            // SQLite returns INTEGER values as long, hence 30L rather than 30.
            Assert.Equal(30L, componente.AS_DataRequest("ARTICULOS", new object[] { "SELECT precio FROM ARTICULOS WHERE codigo = ?", "C" }));
            Assert.Null(componente.AS_DataRequest("ARTICULOS", DBNull.Value));
            var e = Assert.Throws<COMException>(() => componente.AS_GetParams("NO_EXISTE", ref owner));
            Assert.Contains("no such table", e.Message);
        }

        [Fact]
        public void Proveedor_EscrituraConApplyUpdatesYExecute()
        {
            Entrar("ana");
            Sql("CREATE TABLE STOCK(codigo TEXT PRIMARY KEY, cantidad INTEGER NOT NULL)");
            var delta = new DataTable("STOCK");
            delta.Columns.Add("codigo");
            delta.Columns.Add("cantidad");
            delta.Rows.Add("A", 1);
            delta.Rows.Add("B", 2);
            int errores;
            // MaxErrors -1 places no limit on errors, and an apply with no errors returns
            // DBNull.Value.
            Assert.Equal(DBNull.Value, componente.AS_ApplyUpdates("STOCK", Paquete(delta), -1, out errores, ref owner));
            Assert.Equal(0, errores);

            delta.Rows.Clear();
            // Both rows break NOT NULL. With MaxErrors 0, the first failure lifts the count to 1,
            // which is above 0, so D is never tried and only one error comes back.
            delta.Rows.Add("C", null);
            delta.Rows.Add("D", null);
            object mensajes = componente.AS_ApplyUpdates("STOCK", Paquete(delta), 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("NOT NULL", (string)mensajes);

            // A single parameter is passed as a bare value, not as an array.
            object parametros = "A";
            componente.AS_Execute("STOCK", "UPDATE STOCK SET cantidad = 5 WHERE codigo = ?", ref parametros, ref owner);
            int recs;
            parametros = DBNull.Value;
            object paquete = componente.AS_GetRecords("STOCK", -1, out recs, 0, "SELECT cantidad FROM STOCK ORDER BY codigo", ref parametros, ref owner);
            // Ordered by code: A was updated to 5, B keeps 2, and C and D were never inserted.
            Assert.Equal(new[] { "5", "2" }, Columna(paquete, "cantidad"));
        }

        /// <summary>
        /// Abort drops every server session. The new host on the same port therefore has no
        /// logged-in user, while the static database keeps its data.
        /// </summary>
        private void Reiniciar()
        {
            host.Abort();
            host = Servicio.Abrir(puerto);
        }

        [Fact]
        public void SesionPerdida_SeReconectaYRepiteLaLlamada()
        {
            Entrar("ana");
            Sql("CREATE TABLE TURNOS(n INTEGER)");
            Sql("INSERT INTO TURNOS VALUES (7)");
            Reiniciar();
            // The session was lost, yet the call succeeds: the component reconnects and repeats
            // the call, and the row survives the restart.
            Assert.Equal(new[] { "7" }, Columna(Sql("SELECT n FROM TURNOS")[0], "n"));

            Reiniciar();
            int recs;
            object parametros = DBNull.Value;
            // Empty command text falls back to reading the whole table, so recs 1 proves the call
            // was repeated after the restart.
            componente.AS_GetRecords("TURNOS", -1, out recs, 0, "", ref parametros, ref owner);
            Assert.Equal(1, recs);

            Reiniciar();
            var e = Assert.Throws<COMException>(() => componente.BuscarFechaServidor());
            // After a third restart, BuscarFechaServidor is not recovered; the caller gets an
            // exception whose message contains this text.
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void Dispose_LiberaLaSesion()
        {
            Entrar("ana");
            componente.Dispose();
            Assert.Throws<COMException>(() => componente.BuscarFechaServidor());
        }

        [Fact]
        public void ActualizarSalidas_RegistraUsuarioYEmpresa()
        {
            // The distinct user name keeps this test's SALIDAS rows apart from rows written by
            // other tests.
            Entrar("salidas");
            componente.AsignaEmpresa(new object[] { "EMP1" });
            componente.ActualizarSalidas("NOMINA");
            componente.ActualizarSalidas("CONTA");
            object[] leido = Sql("SELECT programa FROM SALIDAS WHERE usuario = 'salidas' AND empresa = 'EMP1' ORDER BY rowid");
            Assert.Equal(new[] { "NOMINA", "CONTA" }, Columna(leido[0], "programa"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutasConParametros()
        {
            Entrar("ana");
            Sql("INSERT INTO PROGRAMAS VALUES ('P1', '/kactus/p1'), ('P2', '/kactus/p2')");
            object rutas;
            // P9 has no path and yields an empty string; the others get the parameters appended
            // after a space.
            componente.BuscarPathProgramaArreglo(new object[] { "P1", "P9", "P2" }, "-e EMP1", "A", "ana", out rutas);
            Assert.Equal(new object[] { "/kactus/p1 -e EMP1", "", "/kactus/p2 -e EMP1" }, (object[])rutas);
            // Empty parameters leave the path alone, with no trailing space.
            componente.BuscarPathProgramaArreglo(new object[] { "P1" }, "", "A", "ana", out rutas);
            Assert.Equal(new object[] { "/kactus/p1" }, (object[])rutas);
        }

        [Fact]
        public void GenerarRMT_NumeraLasFilasYGuardaSusDatos()
        {
            Entrar("rmt");
            componente.AsignaEmpresa(new object[] { "EMP2" });
            // Each call returns the rowid of its new RMT row, so consecutive calls differ by one.
            int primera = componente.GenerarRMT(new object[] { "alta", 1 });
            int segunda = componente.GenerarRMT(new object[] { "baja", 2 });
            Assert.Equal(primera + 1, segunda);
            object[] leido = Sql("SELECT datos FROM RMT WHERE usuario = 'rmt' AND empresa = 'EMP2' ORDER BY rowid");
            // The input values are joined with "|", so {"alta", 1} is stored as "alta|1".
            Assert.Equal(new[] { "alta|1", "baja|2" }, Columna(leido[0], "datos"));
        }

        [Fact]
        public void Generic_DevuelveFilasLeidasYLaPrimera()
        {
            Entrar("ana");
            object fila;
            // The placeholder takes "a", so the query returns two rows and the first is {"a",
            // "x"}.
            Assert.Equal(2, componente.Generic(new object[] { "SELECT ?, 'x' UNION ALL SELECT 'b', 'y'", "a" }, out fila));
            Assert.Equal(new object[] { "a", "x" }, (object[])fila);
        }
    }
}
