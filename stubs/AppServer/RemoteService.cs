// Plain stand-in for the Kactus application server: answers each call from its own arguments and the packets it keeps.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using RemoteClient.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class RemoteService : IRemoteService
    {
        static readonly ConcurrentDictionary<string, object> packets = new ConcurrentDictionary<string, object>();
        bool loggedIn;

        void Received(string operation, params object[] arguments)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", arguments.Select(Show)) + ")");
            if (operation != "ProgramLogin" && !loggedIn)
                throw new FaultException("The session has not logged in.");
        }

        static string Show(object value)
        {
            if (value is object[] items)
                return "[" + string.Join(", ", items.Select(Show)) + "]";
            if (value is string)
                return "\"" + value + "\"";
            if (value is byte[] bytes)
                return BitConverter.ToString(bytes);
            return value == null ? "null" : value.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("ProgramLogin", (object)pDataIN);
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "The user is empty.";
                return 1;
            }
            pStError = "";
            loggedIn = true;
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            object packet;
            return packets.TryGetValue(ProviderName, out packet) ? packet : ProviderName + "|" + Count + "|" + CommandText + "|" + Show(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            return Show(Data);
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            return string.Join(",", packets.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("No command text to execute.");
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = pDataIN.Length == 0 ? "No SQL to execute." : "";
            return pDataIN.Length;
        }
    }
}
