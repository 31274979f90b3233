using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.CodeDom.Compiler;

namespace QuadaRo.Update.Services
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="Services.IUpdateService")]
    public interface IUpdateService
    {
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetAllUpdates", ReplyAction="http://tempuri.org/IUpdateService/GetAllUpdatesResponse")]
        System.Collections.Generic.List<UpdateInfo> GetAllUpdates(int productId, int grouid, string username, string basebuild);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetLatest", ReplyAction="http://tempuri.org/IUpdateService/GetLatestResponse")]
        System.Collections.Generic.List<UpdateInfo> GetLatest(int productId, int grouid, string username, string basebuild, string updatebuild);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetAllUpdatesEx", ReplyAction="http://tempuri.org/IUpdateService/GetAllUpdatesExResponse")]
        System.Collections.Generic.List<UpdateInfo> GetAllUpdatesEx(int productId, int grouid, string username, string basebuild, string culName);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetLatestEx", ReplyAction="http://tempuri.org/IUpdateService/GetLatestExResponse")]
        System.Collections.Generic.List<UpdateInfo> GetLatestEx(int productId, int grouid, string username, string basebuild, string updatebuild, string culName);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/CheckStatus", ReplyAction="http://tempuri.org/IUpdateService/CheckStatusResponse")]
        UpdateInfo CheckStatus(int productId, int grouid, string username, string basebuild, string updatebuild, ref System.Nullable<int> type, ref System.Nullable<System.DateTime> expireyDate);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/CheckStatusEx", ReplyAction="http://tempuri.org/IUpdateService/CheckStatusExResponse")]
        UpdateInfo CheckStatusEx(int productId, int grouid, string username, string basebuild, string updatebuild, ref System.Nullable<int> type, ref System.Nullable<System.DateTime> expireyDate, string culName);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUpdateService/IsInBetaProgram", ReplyAction="http://tempuri.org/IUpdateService/IsInBetaProgramResponse")]
        bool IsInBetaProgram(int groupid);
    }

    
}
