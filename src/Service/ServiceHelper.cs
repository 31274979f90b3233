/*
 * Wraps update-service calls. Each method opens a new UpdateServiceClient, makes one call, and
 * aborts the client afterwards whether the call returned or threw. The product, group, user and
 * base version held since construction go with the status and latest-patch calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuadaRo.Update.Services;
using QuadaRo.Update.Utils;

namespace QuadaRo.Update.Service
{
    /// <summary>
    /// Who calls the update service; every caller asks for this product.
    /// </summary>
    public enum ServiceCallerType
    {
        Date
    }

    /// <summary>
    /// One update-service call per method, through the endpoint the configuration names for
    /// Services.IUpdateService.
    /// </summary>
    public class ServiceHelper
    {
        private readonly int _productId;
        private readonly int _groupId;
        private readonly string _userName;
        private readonly string _baseVersion;

        public ServiceHelper(ServiceCallerType callerType, int groupId, string userName, string baseVersion)
            : this(Constants.ProductId, groupId, userName, baseVersion)
        {
        }

        public ServiceHelper(int productId, int groupId, string userName, string baseVersion)
        {
            _productId = productId;
            _groupId = groupId;
            _userName = userName;
            _baseVersion = baseVersion;
        }

        /// <summary>
        /// Read at each call, so every request carries the current UI culture name, such as fr-FR.
        /// </summary>
        private static string CultureName => CultureInfo.CurrentUICulture.Name;

        public bool IsInTestProgram(int groupId)
        {
            // Uses the group id passed in, not the one this instance holds.
            return Call(client => client.IsInBetaProgram(groupId));
        }

        public UpdateInfo CheckStatus(string updateBuild, ref int? type, ref DateTime? expireDate)
        {
            var client = new UpdateServiceClient();
            try
            {
                // type and expireDate are passed by reference, so the values returned by the
                // service land in the caller's variables.
                return client.CheckStatusEx(_productId, _groupId, _userName, _baseVersion, updateBuild, ref type, ref expireDate, CultureName);
            }
            finally
            {
                client.Abort();
            }
        }

        public List<UpdateInfo> GetLatestPatches(string updateBuild)
        {
            return Call(client => client.GetLatestEx(_productId, _groupId, _userName, _baseVersion, updateBuild, CultureName));
        }

        private static T Call<T>(Func<UpdateServiceClient, T> operation)
        {
            var client = new UpdateServiceClient();
            try
            {
                return operation(client);
            }
            finally
            {
                // Abort ends the channel without a graceful close. That way closing cannot throw
                // and replace the result or the call's own exception.
                client.Abort();
            }
        }
    }
}
