namespace KNmPasypBD.ServiceReference {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPasypWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPasypWCF {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPasypWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPasypWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(
                    string ProviderName, 
                    int Count, 
                    out int RecsOut, 
                    int Options, 
                    string CommandText, 
                    ref object[] Params, 
                    ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPasypWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPasypWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPasypWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPasypWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AS_Execute", ReplyAction="http://kactus/IKNmPasypWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPasypWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/Generic", ReplyAction="http://kactus/IKNmPasypWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPasypWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPasypWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPasypWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPasypWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPasypWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPasypWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPasypWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
