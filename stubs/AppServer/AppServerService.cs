// Stand-in for the application server, which is a separate program not rebuilt here. It has no
// business logic: every answer is computed from the call's arguments and the session's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPreinBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmPreinWCF
    {
        /// <summary>
        /// One data packet per provider name, shared by all sessions.
        /// </summary>
        private static readonly Dictionary<string, byte[]> Packets = new Dictionary<string, byte[]>();

        private string user;
        private object[] empresa;
        private string salidas;

        private void Received(string operation, params object[] values)
        {
            if (user == null)
            {
                throw new FaultException(operation + ": the session has not logged in");
            }
            Console.WriteLine(operation + " " + string.Join(" | ", values.Select(Show)));
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            byte[] bytes = value as byte[];
            if (array != null)
                return "[" + string.Join(", ", array.Select(Show)) + "]";
            if (bytes != null)
                return bytes.Length + " bytes";
            return value == null ? "null" : value.ToString();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Packets)
            {
                Packets[ProviderName] = (byte[])Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            byte[] packet;
            lock (Packets)
            {
                Packets.TryGetValue(ProviderName, out packet);
            }
            RecsOut = packet == null ? 0 : 1;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            lock (Packets)
            {
                return string.Join(",", Packets.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params);
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("AS_Execute: the command text is empty");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = null;
                pStError = "The user is not valid";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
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
            salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)("/programas/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", (object)pDataIN);
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "EjecutarSQL: the statement is empty";
                return 0;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Received("ExecRemoteFunction", FunctionName, pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }
}
