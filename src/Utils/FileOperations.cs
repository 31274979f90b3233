/*
 * Static helpers for the update client. They append timestamped lines to log files in a shared
 * logs folder, keep an XML list of update GUIDs, write an XML report of downloaded and available
 * updates, and start the viewer executable that sits next to the running program. LogsFolder and
 * LoggingLevel are shared static state that both logging methods read, so LogsFolder must be set
 * before either one is called. WriteGuidToFile and LoadGuids use the same Updates/Update/@Guid
 * layout, so LoadGuids reads back what WriteGuidToFile stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using QuadaRo.Update.Bits;
using QuadaRo.Update.Enums;
using QuadaRo.Update.Error;
using QuadaRo.Update.Services;

namespace QuadaRo.Update.Utils
{
    using File = System.IO.File;

    internal static class FileOperations
    {
        public static string LogsFolder { get; set; }
        public static LogLevel LoggingLevel { get; set; }

        public static string GetLogDateTimePart()
        {
            DateTime now = DateTime.Now;
            // The name has the day without a leading zero, the full month name in the current
            // culture, a four-digit year and the 24-hour time with dots instead of colons, so the
            // result can be used as a file name.
            return now.Date.Day + "_" + now.Date.ToString("MMMM") + "_" + now.Date.Year + "_" + now.ToString("HH.mm.ss") + ".log";
        }

        public static void LogPatchError(string jobGuid, string path)
        {
            char[] message = new char[512];
            int errorCode;
            // The native call fills the 512-char buffer. A line is appended to Bits.log only when
            // the call reports success and the decoded text is not empty.
            if (BitsManager.TSPatchGetErrorDetailsEx(jobGuid, message, message.Length, out errorCode))
            {
                ErrorObject error = new ErrorObject();
                error.ErrorCode = errorCode;
                string errorMessage = Utility.StringFromCharBuffer(message);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // The writer opens in append mode and creates the file if it is missing.
                    // Unlike Log, this method does not catch I/O exceptions.
                    using (StreamWriter stream = new StreamWriter(Path.Combine(FileOperations.LogsFolder, "Bits.log"), true))
                    {
                        stream.WriteLine("{0}:{1}\nURL: {2}", DateTime.Now, errorMessage, path);
                        stream.Close();
                    }
                }
            }
        }

        public static void Log(LogLevel level, string sErrorMsg)
        {
            // Every exception is swallowed, so a logging failure never reaches the caller.
            try
            {
                // Error entries are always written. Any other level is written only when
                // LoggingLevel is All or exactly equals that level, so this is a match test, not a
                // threshold.
                if (LoggingLevel == LogLevel.All || LoggingLevel == level || level == LogLevel.Error)
                {
                    using (StreamWriter stream = new StreamWriter(Path.Combine(FileOperations.LogsFolder, "Updates.log"), true))
                    {
                        stream.WriteLine("{0}:Level:[{1}]==>{2}", DateTime.Now, level, sErrorMsg);
                        stream.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteGuidToFile(string file, string updateGuid)
        {
            if (File.Exists(file))
            {
                var xDoc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                // The duplicate check compares raw attribute strings ordinally, so the same GUID
                // in a different case or format counts as new.
                if (xDoc.Element("Updates").Elements("Update").Where(x => (string)x.Attribute("Guid") == updateGuid).Count() == 0)
                {
                    XElement add = new XElement("Update", new XAttribute("Guid", updateGuid));
                    xDoc.Element("Updates").Add(add);
                    // The file is rewritten only when an entry is actually added.
                    xDoc.Save(file, SaveOptions.DisableFormatting);
                }
            }
            else
            {
                // When no file exists, a new root is created holding just this one entry.
                XElement updates = new XElement("Updates");
                XElement update = new XElement("Update", new XAttribute("Guid", updateGuid));
                updates.Add(update);
                updates.Save(file, SaveOptions.DisableFormatting);
            }
        }

        public static HashSet<Guid> LoadGuids(string file)
        {
            HashSet<Guid> guids = new HashSet<Guid>();
            if (File.Exists(file))
            {
                var xDoc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                // Each attribute is parsed with new Guid, so a malformed or missing Guid attribute
                // throws. The HashSet drops repeated values, and a missing file yields an empty
                // set.
                var fileGuids = xDoc.Element("Updates").Elements("Update").Select(p => new Guid((string)p.Attribute("Guid")));
                foreach (Guid guid in fileGuids)
                    guids.Add(guid);
            }
            return guids;
        }

        public static void WriteAvailableUpdatesFile(string file, List<UpdateInfo> servers, MSPFileInfo local, bool badCurrentBuild)
        {
            // Write Xml file containing available updates;

            XElement allUpdates = new XElement("Applicable_Updates");

            // With no local package, the report has no Downloaded_Updates element and no
            // downloaded counts.
            if (local != null)
            {
                XElement local_element = new XElement("Downloaded_Updates");
                allUpdates.Add(local_element);

                if (badCurrentBuild)
                {
                    // Downloaded_Required_Count is added only when the current build is flagged
                    // bad and the downloaded package itself is not bad.
                    if (!local.IsBad)
                    {
                        allUpdates.Add(new XAttribute("Downloaded_Required_Count", 1));
                    }
                }

                allUpdates.Add(new XAttribute("Downloaded_Count", 1));

                // nulls are converted to empty strings in the following statement
                IEnumerable<XElement> local_elements = typeof(MSPFileInfo)
                    .GetProperties().Select(prop => new { prop = prop, val = prop.GetValue(local, null) })
                    .Where(e => e.prop.GetGetMethod() != null)
                    .Select(e => new XElement(e.prop.Name, e.val == null ? "" : e.val));

                // The Update element gets one child per readable public property, named after that
                // property.
                XElement local_updatexml = new XElement("Update", local_elements.ToArray());
                local_element.Add(local_updatexml);
            }

            if (servers != null)
            {
                // Available_Count equals the list size, and it is 0 for an empty list.
                allUpdates.Add(new XAttribute("Available_Count", servers.Count));
                XElement servers_element = new XElement("Available_Updates");
                allUpdates.Add(servers_element);

                foreach (var ui in servers)
                {
                    IEnumerable<XElement> elements = typeof(UpdateInfo)
                        .GetProperties().Select(prop => new { prop = prop, val = prop.GetValue(ui, null) })
                        .Where(e => e.prop.GetGetMethod() != null)
                        .Select(e => new XElement(e.prop.Name, e.val == null ? "" : e.val));

                    XElement server_updatexml = new XElement("Update", elements.ToArray());
                    servers_element.Add(server_updatexml);
                }
            }

            allUpdates.Save(file, SaveOptions.DisableFormatting);
        }

        public static void LaunchUpdateManagerApp(int groupID, string userName)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string fileName = Path.Combine(baseDirectory, "UpdateViewer.exe");
            if (File.Exists(fileName))
            {
                // A null name becomes an empty string. Inner quotes are backslash-escaped and the
                // whole name is wrapped in quotes, so group 7 and user x give the arguments -g 7
                // -u "x".
                string quotedUserName = "\"" + (userName ?? string.Empty).Replace("\"", "\\\"") + "\"";
                // launch the UpdateViewer with the args
                using (var process = new System.Diagnostics.Process { StartInfo = { FileName = fileName, 
                    Arguments = String.Format("-g {0} -u {1}",  groupID, quotedUserName),
                    WorkingDirectory = baseDirectory 
                } })
                {
                    // Start does not wait for the viewer. Disposing releases only the process
                    // handle, and if the executable is missing nothing is launched.
                    process.Start();
                }
            }
        }

    }

}
