using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmPreinBD.ServiceReference

{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPreinWCF", SessionMode = SessionMode.Required)]
    public interface IKNmPreinWCF
    {

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPreinWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPreinWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPreinWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPreinWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPreinWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPreinWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPreinWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);



        //----------- METODOS GENERALES -----------------------
        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPreinWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/Generic", ReplyAction = "http://kactus/IKNmPreinWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPreinWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPreinWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPreinWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPreinWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPreinWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPreinWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action = "http://kactus/IKNmPreinWCF/ExecRemoteFunction", ReplyAction = "http://kactus/IKNmPreinWCF/ExecRemoteFunctionResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError);

    }
}
