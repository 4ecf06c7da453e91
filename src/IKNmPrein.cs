/*
 * Declares the COM contract, fixed by its Guid, that COM clients use to point the component at a
 * server, log in, run SQL, call remote functions and exchange variant arguments that travel as
 * object arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmPreinBD
{
    [ComVisible(true)]
    [Guid("FC5B773C-8125-41D3-95C0-6FD19DB969A8")]
    public interface IKNmPrein
    {
        /// <summary>
        /// Must be called before any other member, because every other member uses the channel it
        /// creates.
        /// </summary>
        void Set_Appserver(string server, string port);
        /// <summary>
        /// Returns 1, a failed login, with the error text when the login or the transport fails.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ExecRemoteFunction(string FunctionName, Object pDataIn, out Object pDataOut, out string pStError);

    }
}
