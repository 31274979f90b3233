/*
 * Round-trips the updates files that FileOperations writes. One update written by
 * WriteAvailableUpdatesFile is read back through the PlatformUpdates mapping in
 * AvailableUpdatesXmlHelper. Repeated WriteGuidToFile calls are checked against both LoadGuids and
 * the raw XML. xUnit makes a new instance for each test, so each test gets its own folder under
 * the temp path; nothing here deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuadaRo.Update.Services;
using QuadaRo.Update.Utils;
using Xunit;

namespace QuadaRo.UpdateTests
{
    public class AvailableUpdatesFileTests
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void WrittenUpdateIsReadBackByTheInstallerReader()
        {
            var update = new UpdateInfo
            {
                Name = "Update 1", Version = "8.8.1234.5679", BaseBuild = "8.8.1234.5678", SequenceNo = "8.8.1234.5679",
                GUID = Guid.NewGuid().ToString("B"), DownloadURL = "http://127.0.0.1/p.exe", Size = 42, UpdateNum = 1,
                AvailableDate = new DateTime(2024, 3, 3), IsPatch = true, IsCritical = true
            };
            string file = Path.Combine(_folder, Constants.AVAILABLE_UPDATES_XML);

            // The list holds this single update, so the one Update element read back below must be
            // it.
            FileOperations.WriteAvailableUpdatesFile(file, new List<UpdateInfo> { update }, null, false);
            UpdateInfo read = AvailableUpdatesXmlHelper.DeserializeObject<PlatformUpdates>(File.ReadAllText(file)).ServerUpdate.Update;

            Assert.Equal(update.SequenceNo, read.SequenceNo);
            Assert.Equal(update.GUID, read.GUID);
            Assert.Equal(update.AvailableDate, read.AvailableDate);
            Assert.Equal(42, read.Size);
            // IsBad was never set on the written update, so it must come back false.
            Assert.True(read.IsPatch && read.IsCritical && !read.IsBad);
            // Description was never set either, yet it must read back as an empty string rather
            // than null.
            Assert.Equal("", read.Description);
        }

        [Fact]
        public void GuidFileKeepsOneEntryPerGuid()
        {
            string file = Path.Combine(_folder, Constants.UPDATES_GUIDS_XML);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();

            FileOperations.WriteGuidToFile(file, first.ToString());
            FileOperations.WriteGuidToFile(file, second.ToString());
            // Writing the first GUID a second time must not add an entry: the set still holds two
            // GUIDs and the file two Update elements.
            FileOperations.WriteGuidToFile(file, first.ToString());

            Assert.Equal(new HashSet<Guid> { first, second }, FileOperations.LoadGuids(file));
            Assert.Equal(2, System.Xml.Linq.XDocument.Load(file).Root.Elements("Update").Count());
        }
    }
}
