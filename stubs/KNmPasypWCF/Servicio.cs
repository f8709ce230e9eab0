// Stand-in for the Kactus application server (KNmPasypWCF), which can't be had here.
// Its business logic is not rebuilt: the log-in takes any user (the key is not checked),
// and the data lives in one in-memory SQLite database shared by all sessions.
// Run as: mono KNmPasypWCF.exe [port]   (8090 when no port is given)
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNmPasypBD.ServiceReference;

namespace KNmPasypWCF
{
    // Mono sends a FaultException's own message to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmPasypWCF
    {
        private static readonly SqliteConnection db = AbrirBase();
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Abrir(puerto);
            Console.WriteLine("KNmPasypWCF listening on net.tcp://localhost:{0}/KNmPasypWCF", puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNmPasypWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/KNmPasypWCF");
            host.Open();
            return host;
        }

        private static SqliteConnection AbrirBase()
        {
            var con = new SqliteConnection("Data Source=:memory:");
            con.Open();
            using (var cmd = new SqliteCommand("CREATE TABLE PROGRAMAS(codigo TEXT PRIMARY KEY, ruta TEXT);" +
                "CREATE TABLE SALIDAS(programa, usuario, empresa, fecha); CREATE TABLE RMT(empresa, usuario, datos)", con))
            {
                cmd.ExecuteNonQuery();
            }
            return con;
        }

        // Runs one statement with its parameters bound in order; SQLite's refusals come back as faults.
        private static DataTable Ejecutar(string sql, IEnumerable<object> parametros, string tabla, out int filas)
        {
            var dt = new DataTable(tabla);
            filas = 0;
            if (string.IsNullOrEmpty(sql))
            {
                return dt;
            }
            lock (db)
            {
                try
                {
                    using (var cmd = new SqliteCommand(sql, db))
                    {
                        foreach (object p in parametros)
                        {
                            cmd.Parameters.Add(new SqliteParameter { Value = p });
                        }
                        using (var lector = cmd.ExecuteReader())
                        {
                            dt.Load(lector);
                            filas = dt.Rows.Count > 0 ? dt.Rows.Count : Math.Max(lector.RecordsAffected, 0);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    throw new FaultException(e.Message);
                }
            }
            return dt;
        }

        private static DataTable Ejecutar(string sql, params object[] parametros)
        {
            int filas;
            return Ejecutar(sql, parametros, "Resultado", out filas);
        }

        private static string Paquete(DataTable dt)
        {
            var texto = new StringWriter();
            dt.WriteXml(texto);
            return texto.ToString();
        }

        private static object Valor(object v)
        {
            return v is DBNull ? null : v;
        }

        private void Validar()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha sido iniciada");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string u = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(u))
            {
                pDataOUT = new object[0];
                pStError = "El usuario es obligatorio";
                return 1;
            }
            usuario = u;
            pDataOUT = new object[] { u, DateTime.Now };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            try
            {
                int filas;
                var dt = Ejecutar((string)pDataIN[0], pDataIN.Skip(1), "Resultado", out filas);
                pDataOUT = new object[] { Paquete(dt), filas };
                pStError = "";
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Validar();
            var dt = Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table'");
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            int filas;
            var dt = Ejecutar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText,
                Params ?? new object[0], ProviderName, out filas);
            while (Count >= 0 && dt.Rows.Count > Count)
            {
                dt.Rows.RemoveAt(Count);
            }
            RecsOut = dt.Rows.Count;
            return Paquete(dt);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            var dt = Ejecutar("SELECT * FROM " + ProviderName + " LIMIT 0");
            return string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            int filas;
            return Paquete(Ejecutar("SELECT * FROM " + ProviderName + " WHERE rowid = ?", new[] { Row }, ProviderName, out filas));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            var dt = Ejecutar((string)Data[0], Data.Skip(1).ToArray());
            return dt.Rows.Count > 0 ? Valor(dt.Rows[0][0]) : null;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            var ds = new DataSet();
            ds.ReadXml(new StringReader((string)Delta));
            var errores = new List<string>();
            ErrorCount = 0;
            foreach (DataRow fila in ds.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()))
            {
                var columnas = fila.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                try
                {
                    Ejecutar("INSERT OR REPLACE INTO " + ProviderName + " (" + string.Join(",", columnas) + ") VALUES ("
                        + string.Join(",", columnas.Select(c => "?")) + ")", fila.ItemArray);
                }
                catch (FaultException e)
                {
                    errores.Add(e.Message);
                    if (++ErrorCount > MaxErrors && MaxErrors != -1)
                    {
                        break;
                    }
                }
            }
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Ejecutar(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Ejecutar("INSERT INTO SALIDAS VALUES (?, ?, ?, ?)", pStCodProg, usuario, empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma.Select(codigo =>
            {
                var dt = Ejecutar("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", codigo);
                if (dt.Rows.Count == 0)
                {
                    return "";
                }
                return (object)(string.IsNullOrEmpty(pStParams) ? dt.Rows[0][0] + "" : dt.Rows[0][0] + " " + pStParams);
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            var dt = Ejecutar("INSERT INTO RMT VALUES (?, ?, ?); SELECT last_insert_rowid()", empresa, usuario, string.Join("|", pDataIN));
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            int filas;
            var dt = Ejecutar((string)pDataIN[0], pDataIN.Skip(1), "Resultado", out filas);
            pDataOUT = dt.Rows.Count > 0 ? dt.Rows[0].ItemArray.Select(Valor).ToArray() : new object[0];
            return dt.Rows.Count;
        }
    }
}
