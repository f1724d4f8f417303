using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EvtaRio;

namespace Tests
{
    /// <summary>
    /// Runs the stand-in application server as its own process on a free loopback port.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        Process proceso;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        /// <summary>
        /// Connects the client to this server and logs in, as a COM client does first.
        /// </summary>
        public void Conectar(IMelteNor cliente)
        {
            object dataOut;
            string error;
            cliente.Set_Appserver("localhost", Puerto);
            cliente.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error);
        }

        void Iniciar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The server prints one line once it listens.
            proceso.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Reads what the server prints until a line holds the text, or five seconds pass.
        /// </summary>
        public bool Imprimio(string texto)
        {
            Task<string> linea;
            while ((linea = proceso.StandardOutput.ReadLineAsync()).Wait(5000))
                if (linea.Result.Contains(texto))
                    return true;
            return false;
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Reiniciar()
        {
            Detener();
            Iniciar();
        }

        public void Dispose()
        {
            if (!proceso.HasExited)
                Detener();
        }
    }
}
