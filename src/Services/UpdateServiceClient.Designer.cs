using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

namespace QuadaRo.Update.Services
{
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateServiceClient : ClientBase<IUpdateService>, IUpdateService
    {
        public UpdateServiceClient()
        {
        }

        public UpdateServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public UpdateServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpdateServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpdateServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public List<UpdateInfo> GetAllUpdates(int productId, int grouid, string username, string basebuild)
        {
            return Channel.GetAllUpdates(productId, grouid, username, basebuild);
        }

        public List<UpdateInfo> GetLatest(int productId, int grouid, string username, string basebuild, string updatebuild)
        {
            return Channel.GetLatest(productId, grouid, username, basebuild, updatebuild);
        }

        public List<UpdateInfo> GetAllUpdatesEx(int productId, int grouid, string username, string basebuild, string culName)
        {
            return Channel.GetAllUpdatesEx(productId, grouid, username, basebuild, culName);
        }

        public List<UpdateInfo> GetLatestEx(int productId, int grouid, string username, string basebuild, string updatebuild, string culName)
        {
            return Channel.GetLatestEx(productId, grouid, username, basebuild, updatebuild, culName);
        }

        public UpdateInfo CheckStatus(int productId, int grouid, string username, string basebuild, string updatebuild, ref int? type, ref System.DateTime? expireyDate)
        {
            return Channel.CheckStatus(productId, grouid, username, basebuild, updatebuild, ref type, ref expireyDate);
        }

        public UpdateInfo CheckStatusEx(int productId, int grouid, string username, string basebuild, string updatebuild, ref int? type, ref DateTime? expireyDate, string culName)
        {
            return Channel.CheckStatusEx(productId, grouid, username, basebuild, updatebuild, ref type, ref expireyDate, culName);
        }

        public bool IsInBetaProgram(int groupid)
        {
            return Channel.IsInBetaProgram(groupid);
        }

    }
}
