// Stand-in for the application server: one instance a session, which keeps its user and company.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSoFacosBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSoFacosServer
{
    // Mono sends a FaultException's own text to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKSoFacosWCF
    {
        private readonly SqliteConnection conexion = ((Servidor)OperationContext.Current.Host).Conexion;
        private string usuario;
        private string empresa;

        private void Sesion()
        {
            if (usuario == null) throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
        }

        /// <summary>
        /// Runs sql with valores bound as @p1, @p2, ... A query gives its packet (column names,
        /// then at most max rows when max >= 0), another statement [rows affected].
        /// </summary>
        private object[] Correr(string sql, IEnumerable<object> valores, int max, out int filas)
        {
            lock (conexion)
            {
                try
                {
                    using (var cmd = new SqliteCommand(sql, conexion))
                    {
                        int i = 0;
                        foreach (object valor in valores)
                            cmd.Parameters.AddWithValue("@p" + ++i, valor);
                        using (SqliteDataReader lector = cmd.ExecuteReader())
                        {
                            if (lector.FieldCount == 0)
                            {
                                filas = lector.RecordsAffected;
                                return new object[] { filas };
                            }
                            var paquete = new List<object> { Enumerable.Range(0, lector.FieldCount).Select(c => (object)lector.GetName(c)).ToArray() };
                            while ((max < 0 || paquete.Count <= max) && lector.Read())
                            {
                                var fila = new object[lector.FieldCount];
                                lector.GetValues(fila);
                                paquete.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                            }
                            filas = paquete.Count - 1;
                            return paquete.ToArray();
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        private object[] Correr(string sql, params object[] valores)
        {
            int filas;
            return Correr(sql, valores, -1, out filas);
        }

        /// <summary>The first row's first value, or null when there is no row.</summary>
        private object Valor(string sql, params object[] valores)
        {
            object[] paquete = Correr(sql, valores);
            return paquete.Length > 1 ? ((object[])paquete[1])[0] : null;
        }

        /// <summary>The provider's column names; an unknown provider raises FaultException.</summary>
        private object[] Columnas(string proveedor)
        {
            Sesion();
            if (!((object[])AS_GetProviderNames()).Contains(proveedor))
                throw new FaultException("Proveedor desconocido: " + proveedor);
            return (object[])Correr("SELECT * FROM \"" + proveedor + "\" LIMIT 0")[0];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object[] delta = (object[])Delta;
            object[] nombres = (object[])delta[0];
            object[] columnas = Columnas(ProviderName);
            object desconocida = nombres.FirstOrDefault(n => !columnas.Contains(n));
            if (desconocida != null) throw new FaultException("Columna desconocida en " + ProviderName + ": " + desconocida);
            string sql = "INSERT OR REPLACE INTO \"" + ProviderName + "\" (\"" + string.Join("\", \"", nombres)
                + "\") VALUES (" + string.Join(", ", nombres.Select((n, i) => "@p" + (i + 1))) + ")";
            var errores = new List<object>();
            foreach (object[] fila in delta.Skip(1))
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors) break;
                try
                {
                    Correr(sql, fila);
                }
                catch (FaultException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Columnas(ProviderName);
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM \"" + ProviderName + "\"" : CommandText;
            return Correr(sql, (Params ?? new object[0]).Where(v => !"".Equals(v)), Count, out RecsOut);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            object clave = Columnas(ProviderName)[0];
            string sql = "SELECT COUNT(*) FROM \"" + ProviderName + "\"";
            return "".Equals(Data[0]) ? Valor(sql) : Valor(sql + " WHERE \"" + clave + "\" = @p1", Data[0]);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Correr("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Skip(1).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Correr("SELECT * FROM \"" + ProviderName + "\" WHERE \"" + Columnas(ProviderName)[0] + "\" = @p1", ((object[])Row)[0]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Columnas(ProviderName);
            Correr(CommandText, Params as object[] ?? (Params == null ? new object[0] : new[] { Params }));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] paquete = Correr("SELECT CODIGO, NOMBRE FROM USUARIOS WHERE CODIGO = @p1 AND CLAVE = @p2", pDataIN[0], pDataIN[1]);
            pDataOUT = paquete.Skip(1).Cast<object[]>().FirstOrDefault() ?? new object[0];
            pStError = pDataOUT.Length == 0 ? "Usuario o clave incorrectos" : "";
            if (pDataOUT.Length == 0) return 1;
            usuario = (string)pDataOUT[0];
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            int filas;
            pDataOUT = Correr((string)pDataIN[0], pDataIN.Skip(1), -1, out filas);
            return filas;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Correr("INSERT INTO SALIDAS (PROGRAMA, USUARIO, FECHA) VALUES (@p1, @p2, @p3)", pStCodProg, usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(c => Valor("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", c) ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            lock (conexion)
            {
                Correr("INSERT INTO RMT (USUARIO, DATOS) VALUES (@p1, @p2)", usuario, string.Join("|", pDataIN));
                return Convert.ToInt32(Valor("SELECT last_insert_rowid()"));
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            if (Valor("SELECT CODIGO FROM EMPRESAS WHERE CODIGO = @p1", pDataIN[0]) == null)
                throw new FaultException("Empresa desconocida: " + pDataIN[0]);
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pStError = "";
            try
            {
                pDataOUT = Correr((string)pDataIN[0]);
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
