namespace KSoFacosBD.ServiceReference
{
    using System;
    using System.ServiceModel;
    
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKSoFacosWCF", SessionMode = SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IKSoFacosWCF
    {


        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKSoFacosWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_GetRecords", ReplyAction = "http://kactus/IKSoFacosWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,ref object [] Params , ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_DataRequest", ReplyAction = "http://kactus/IKSoFacosWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKSoFacosWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_GetParams", ReplyAction = "http://kactus/IKSoFacosWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_RowRequest", ReplyAction = "http://kactus/IKSoFacosWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/AS_Execute", ReplyAction = "http://kactus/IKSoFacosWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKSoFacosWCF/ProgramLogin", ReplyAction = "http://kactus/IKSoFacosWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKSoFacosWCF/Generic", ReplyAction = "http://kactus/IKSoFacosWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKSoFacosWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKSoFacosWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKSoFacosWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKSoFacosWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKSoFacosWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKSoFacosWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKSoFacosWCF/GenerarRMT", ReplyAction = "http://kactus/IKSoFacosWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

       [OperationContract(Action = "http://kactus/IKSoFacosWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKSoFacosWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

       [ServiceKnownType(typeof(object[]))]
       [OperationContract(Action = "http://kactus/IKSoFacosWCF/EjecutarSQL", ReplyAction = "http://kactus/IKSoFacosWCF/EjecutarSQLResponse")]
       int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
