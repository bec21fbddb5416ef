// The desktop client's part: creates KSoFacos by its ProgId and drives one session.
using System;
using System.Linq;
using KSoFacosBD;
using Microsoft.VisualBasic;
using Midas;

namespace Ejemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The object is created through COM by its ProgId, so KSoFacosBD must be registered;
            // the same object is then used through both interfaces.
            object objeto = Interaction.CreateObject("KSoFacosBD.KSoFacos");
            var facos = (IKSoFacos)objeto;
            var proveedor = (IAppServer)objeto;
            // Expects host, port, user and password as arguments; with fewer than four,
            // IndexOutOfRangeException is thrown here or at the login.
            facos.Set_Appserver(args[0], args[1]);
            object usuario;
            string error;
            if (facos.ProgramLogin(new object[] { args[2], args[3] }, out usuario, out error) != 0)
            {
                Console.WriteLine("Login fallido: " + error);
                return 1;
            }
            Console.WriteLine("Login: " + Texto(usuario));
            facos.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("Proveedores: " + Texto(proveedor.AS_GetProviderNames()));
            int filas;
            object parametros = DBNull.Value, dueno = null;
            // Count -1 asks for all rows, and filas receives how many came back; parametros goes
            // by reference, so the call may replace the DBNull.
            object empleados = proveedor.AS_GetRecords("EMPLEADOS", -1, out filas, 0, null, ref parametros, ref dueno);
            Console.WriteLine("EMPLEADOS ({0} filas): {1}", filas, Texto(empleados));
            Console.WriteLine("Fecha del servidor: " + facos.BuscarFechaServidor());
            object resultado;
            facos.EjecutarSQL(new object[] { "SELECT CODIGO, NOMBRE FROM EMPRESAS" }, out resultado, out error);
            Console.WriteLine("EjecutarSQL: " + Texto(resultado) + error);
            ((IDisposable)objeto).Dispose();
            return 0;
        }

        /// <summary>
        /// Renders nested object[] packets recursively, so { "E1", { 1, 2 } } becomes "[E1, [1,
        /// 2]]"; any other value goes through Convert.ToString, so null prints as an empty string.
        /// </summary>
        private static string Texto(object valor)
        {
            object[] lista = valor as object[];
            return lista == null ? Convert.ToString(valor) : "[" + string.Join(", ", lista.Select(Texto)) + "]";
        }
    }
}
