// Stand-in for the application server that KNmCcont forwards to, which can't be had here. It
// hosts IKNmCcontWCF over net.tcp with one service instance per session and works each answer out
// from the request: it logs users in, hands arrays back, and keeps provider data in memory.
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using KNmCcontBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmCcontWCF
    {
        /// <summary>Provider data, shared by every session of the server.</summary>
        private static readonly ConcurrentDictionary<string, object> Providers = new ConcurrentDictionary<string, object>();
        /// <summary>How long each call after the login takes before it is worked, for a slow server.</summary>
        public static TimeSpan Delay = TimeSpan.Zero;
        private string user;
        private string company;

        /// <summary>Prints the call and refuses it when the session has no successful login.</summary>
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + " " + string.Join(" ", args));
            Thread.Sleep(Delay);
            if (user == null)
                throw new FaultException(operation + ": no user has logged in in this session");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            Console.WriteLine("ProgramLogin " + name);
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(name))
            {
                pStError = "No user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Console.WriteLine("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        /// <summary>Hands the input array back, with its length and no error.</summary>
        private int HandBack(string operation, object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call(operation, pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return HandBack("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return HandBack("Procesar", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return HandBack("Progreso", pDataIn, out pDataOut, out pStError);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = pDataIN[0] as string;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("ActualizarSalidas: no program code given");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName);
            Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, CommandText);
            object data;
            if (!Providers.TryGetValue(ProviderName, out data))
                throw new FaultException("AS_GetRecords: provider " + ProviderName + " holds no data");
            RecsOut = 1;
            return data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName);
            return string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("AS_Execute: no command given");
        }
    }

    public static class Program
    {
        /// <summary>Opens the server at net.tcp://localhost:{port}/IKNmCcontWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmCcontWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmCcontWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Open(port);
            Console.WriteLine("Listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
