// Stand-in for the application server: hosts IKSoFacosWCF over net.tcp on a SQLite file.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KSoFacosBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSoFacosServer
{
    public class Servidor : ServiceHost
    {
        /// <summary>The server's one connection; every use locks it.</summary>
        public readonly SqliteConnection Conexion;

        private Servidor(string archivo) : base(typeof(Servicio))
        {
            Conexion = new SqliteConnection("Data Source=" + archivo + ";Version=3");
            // Mono's WCF leaves a TransactionScope on the thread that opens a host or a channel; a
            // connection opened there would join it and never commit, so it opens on a new thread.
            var abrir = new Thread(Conexion.Open);
            abrir.Start();
            abrir.Join();
            using (var cmd = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'", Conexion))
            {
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0) return;
            }
            using (var esquema = new StreamReader(typeof(Servidor).Assembly.GetManifestResourceStream("schema.sql")))
            using (var cmd = new SqliteCommand(esquema.ReadToEnd(), Conexion))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Opens the database (creating its tables when missing) and listens on localhost.</summary>
        public static Servidor Iniciar(int puerto, string archivo)
        {
            var host = new Servidor(archivo);
            var endpoint = host.AddServiceEndpoint(typeof(IKSoFacosWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKSoFacosWCF");
            KnownTypes.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Conexion.Dispose();
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            string archivo = args.Length > 1 ? args[1] : "ksofacos.db";
            using (Iniciar(puerto, archivo))
            {
                Console.WriteLine("Escuchando en net.tcp://localhost:{0}/IKSoFacosWCF ({1})", puerto, archivo);
                // Without a console (started in the background) it runs until it is killed.
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
