// Stand-in for the application server, which can't be had here. It answers each call of the
// IAppServerService contract from its arguments and the session's state: providers' rows are kept
// in memory for the life of the process, and nothing reaches a database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly Dictionary<string, List<string>> rows = new Dictionary<string, List<string>>();

        /// <summary>Gets each call that arrives, as one line.</summary>
        public static Action<string> Received = Console.WriteLine;

        private string user;
        private string company;

        public static ServiceHost Open(int port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;

            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), binding, "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is object[])
            {
                return "[" + string.Join(", ", ((object[])value).Select(Format)) + "]";
            }
            if (value is string)
            {
                return "\"" + ((string)value).Replace("\n", "\\n") + "\"";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reports the call and returns its line. A session that has not logged in is refused.
        /// </summary>
        private string Call(string name, params object[] args)
        {
            string line = name + "(" + string.Join(", ", args.Select(Format)) + ")";
            Received(line);
            if (user == null && name != "ProgramLogin")
            {
                throw new FaultException("Session not logged in: " + name + " refused");
            }
            return line;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (rows)
            {
                rows[ProviderName] = ((string)Delta).Split('\n').ToList();
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            List<string> found;
            lock (rows)
            {
                if (!rows.TryGetValue(ProviderName, out found))
                {
                    throw new FaultException("Provider " + ProviderName + " holds no rows");
                }
                found = Count < 0 ? found.ToList() : found.Take(Count).ToList();
            }
            RecsOut = found.Count;
            return string.Join("\n", found);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Call("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (rows)
            {
                return string.Join("\n", rows.Keys.OrderBy(k => k));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            OwnerData = Call("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            OwnerData = Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return OwnerData;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", new object[] { pDataIN });
            string name = Convert.ToString(pDataIN[0], CultureInfo.InvariantCulture);
            if (name == "")
            {
                pDataOUT = null;
                pStError = "Login refused: the user is empty";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { "Welcome " + user, pDataIN.Length };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Call("Generic", new object[] { pDataIN }), company };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", new object[] { pDataIN });
            company = Convert.ToString(pDataIN[0], CultureInfo.InvariantCulture);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Call("EjecutarSQL", new object[] { pDataIN }) };
            pStError = "";
            return pDataIN.Length;
        }
    }
}
