// Stand-in for the vendor's update service (a server not to be had): the service answers,
// each computed from the catalog XML file, which is read afresh for every call.
//
// Catalog format:
// <Catalog>
//   <Update Groups="1 2">            (Groups: ids it is offered to, space/comma separated; absent = all groups)
//     <Name>..</Name> <Version>8.8.1234.5679</Version> <BaseBuild>8.8.1234.5678</BaseBuild> ...
//     (any UpdateInfo property as an element; dates as yyyy-MM-dd, bools as true/false)
//   </Update>
//   <Build Version="8.8.1234.5678" ExpireDate="2030-01-31" WarningDays="30" RolledBack="false" />
//   <BetaGroup>7</BetaGroup>
// </Catalog>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using QuadaRo.Update.Services;

namespace UpdateServiceStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class UpdateService : IUpdateService
    {
        private readonly string catalogPath;

        public UpdateService(string catalogPath)
        {
            this.catalogPath = catalogPath;
        }

        // The component never asks for every update; the stand-in does not offer it.
        public List<UpdateInfo> GetAllUpdates(int productId, int grouid, string username, string basebuild)
        {
            throw new NotSupportedException();
        }

        public List<UpdateInfo> GetAllUpdatesEx(int productId, int grouid, string username, string basebuild, string culName)
        {
            throw new NotSupportedException();
        }

        public List<UpdateInfo> GetLatest(int productId, int grouid, string username, string basebuild, string updatebuild)
        {
            XElement root = XElement.Load(catalogPath);
            Version current = ParseVersion(updatebuild);
            return root.Elements("Update")
                       .Where(e => OfferedTo(e, grouid))
                       .Select(ReadUpdate)
                       .Where(u => SameVersion(u.BaseBuild, basebuild))
                       .Where(u => current == null || ParseVersion(u.Version) > current)
                       .OrderByDescending(u => ParseVersion(u.IsPatch ? u.SequenceNo : u.Version))
                       .ThenByDescending(u => ParseVersion(u.Version))
                       .ToList();
        }

        public List<UpdateInfo> GetLatestEx(int productId, int grouid, string username, string basebuild, string updatebuild, string culName)
        {
            return GetLatest(productId, grouid, username, basebuild, updatebuild);
        }

        public UpdateInfo CheckStatus(int productId, int grouid, string username, string basebuild, string updatebuild, ref int? type, ref DateTime? expireyDate)
        {
            XElement root = XElement.Load(catalogPath);
            XElement build = root.Elements("Build").FirstOrDefault(b => SameVersion((string)b.Attribute("Version"), updatebuild));
            type = -1;
            if (build != null)
            {
                DateTime? expire = (DateTime?)build.Attribute("ExpireDate");
                int warningDays = (int?)build.Attribute("WarningDays") ?? 0;
                expireyDate = expire;
                if ((bool?)build.Attribute("RolledBack") == true)
                    type = 2;
                else if (expire.HasValue && DateTime.Today > expire.Value.Date)
                    type = 1;
                else if (expire.HasValue && DateTime.Today >= expire.Value.Date.AddDays(-warningDays))
                    type = 0;
            }

            UpdateInfo latest = GetLatest(productId, grouid, username, basebuild, updatebuild).FirstOrDefault();
            Console.WriteLine($"CheckStatus group={grouid} base={basebuild} build={updatebuild}: type={type}, expireyDate={expireyDate:yyyy-MM-dd}, latest={latest?.Version ?? "none"}");
            return latest;
        }

        public UpdateInfo CheckStatusEx(int productId, int grouid, string username, string basebuild, string updatebuild, ref int? type, ref DateTime? expireyDate, string culName)
        {
            return CheckStatus(productId, grouid, username, basebuild, updatebuild, ref type, ref expireyDate);
        }

        public bool IsInBetaProgram(int groupid)
        {
            XElement root = XElement.Load(catalogPath);
            return root.Elements("BetaGroup").Any(g => (int)g == groupid);
        }

        private static bool OfferedTo(XElement update, int groupId)
        {
            string groups = (string)update.Attribute("Groups");
            if (string.IsNullOrWhiteSpace(groups))
                return true;
            return groups.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                         .Any(g => g.Trim() == groupId.ToString(CultureInfo.InvariantCulture));
        }

        // Each child element of <Update> sets the UpdateInfo property of the same name.
        private static UpdateInfo ReadUpdate(XElement update)
        {
            var info = new UpdateInfo();
            foreach (XElement field in update.Elements())
            {
                var property = typeof(UpdateInfo).GetProperty(field.Name.LocalName);
                if (property == null)
                    throw new FormatException($"Catalog: unknown Update field '{field.Name.LocalName}'");
                object value = property.PropertyType == typeof(DateTime)
                    ? DateTime.Parse(field.Value, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(field.Value.Trim(), property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(info, value);
            }
            return info;
        }

        private static Version ParseVersion(string text)
        {
            return Version.TryParse(text, out Version v) ? v : null;
        }

        private static bool SameVersion(string a, string b)
        {
            Version va = ParseVersion(a), vb = ParseVersion(b);
            return va != null && vb != null ? va == vb : string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
