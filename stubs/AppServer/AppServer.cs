// A plain stand-in for the application server behind the gateway's WCF contract, not the real
// server. Every answer is computed from the call's input and the session's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using EvtaRio.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IMelteNorWCF
    {
        /// <summary>
        /// Provider name to its last packet, shared by all sessions.
        /// </summary>
        static readonly Dictionary<string, object> proveedores = new Dictionary<string, object>();
        static int sesiones;

        readonly int sesion = Interlocked.Increment(ref sesiones);
        string usuario;
        object empresa;

        static void Main(string[] args)
        {
            string direccion = string.Format("net.tcp://localhost:{0}/{1}", args[0], typeof(IMelteNorWCF).Name);
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IMelteNorWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Listening on " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        void RequiereLogin()
        {
            if (usuario == null)
                throw new FaultException("A login is required before this operation");
        }

        /// <summary>
        /// Gives back the items that arrived with the session's company.
        /// </summary>
        int ConEmpresa(object[] items, out object[] dataOut, out string error)
        {
            RequiereLogin();
            dataOut = items.Concat(new[] { empresa }).ToArray();
            error = "";
            return items.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pStError = "User and password are required";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user, sesion };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequiereLogin();
            lock (proveedores)
                proveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequiereLogin();
            // Gives back in OwnerData the command text and the parameters that arrived.
            OwnerData = CommandText.Trim() + "(" + string.Join(",", Params) + ")";
            object paquete;
            lock (proveedores)
                RecsOut = proveedores.TryGetValue(ProviderName, out paquete) ? 1 : 0;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequiereLogin();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            RequiereLogin();
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequiereLogin();
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequiereLogin();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequiereLogin();
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("CommandText is empty for provider " + ProviderName);
            Params = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequiereLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequiereLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequiereLogin();
            Console.WriteLine("Session {0}: exit recorded for program {1}", sesion, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequiereLogin();
            pDataOUT = pArrPrograma.Select(codigo => (object)(pStParams + "/" + codigo)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequiereLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequiereLogin();
            empresa = pDataIN[0];
            Console.WriteLine("Session {0}: company {1}", sesion, empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return ConEmpresa(pDataIN, out pDataOUT, out pStError);
        }

        public int ProcesarArchivos(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return ConEmpresa(pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return ConEmpresa(pDataIn, out pDataOut, out pStError);
        }
    }
}
