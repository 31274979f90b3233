/*
 * Builds a read-only description of an update package from one of three sources. For an .exe path,
 * the caller passes all the values in. For an .msi path, it reads installer Property rows through
 * a silent session. For an .msp path, it reads patch metadata and then the optional _QuadaRo and
 * _QuadaRoCOMReg tables. Most properties have private setters, so their values are fixed once a
 * constructor returns.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using System.Collections.Generic;

namespace QuadaRo.Update.File
{
	public class MSPFileInfo
	{
		string _displayname;
		public MSPFileInfo(string packagePath, string displayName, DateTime deployed, Guid updateCode, string version, string descriptionURL)
		{
			// Only the extension is checked, and case is ignored, so ".EXE" passes; any other
			// extension throws before the file is touched.
			if (!System.IO.Path.GetExtension(packagePath).EndsWith("exe", StringComparison.OrdinalIgnoreCase))
				throw new Exception("Not an install file");

			FileInfo info = new System.IO.FileInfo(packagePath);

			Size = info.Length;
			Deployed = deployed;
			UpdateCode = updateCode;
			DisplayName = displayName;
			// Here the target product code is given the same GUID as the update code.
			TargetProductCode = updateCode;
			// Parsing "1.2.3" succeeds, but that Version has no revision part, so RTMBuild becomes
			// -1.
			Sequence = new System.Version(version);
			try
			{
				// A string that Uri rejects, null included, leaves DescriptionURL null and
				// construction goes on.
				DescriptionURL = new Uri(descriptionURL);
			}
			catch
			{
				//bad URL in pack
			}
			Path = packagePath;
			RTMBuild = Sequence.Revision;
			Version = version;
		}

		public MSPFileInfo(string packagePath)
		{
			bool isInstall = false;

			// The extension picks the branch: ".msi" reads installer properties, ".msp" reads
			// patch metadata, and anything else throws.
			if (System.IO.Path.GetExtension(packagePath).EndsWith("msi", StringComparison.OrdinalIgnoreCase))
				isInstall = true;
			else if (System.IO.Path.GetExtension(packagePath).EndsWith("msp", StringComparison.OrdinalIgnoreCase))
				isInstall = false;
			else
				throw new Exception("Not a patch file");

			if(isInstall)
			{
				// Any failure in this block is swallowed, for example a missing property row that
				// makes [0] go out of range. Properties not yet assigned then keep their defaults.
				try
				{
					// Silent UI is set on the Installer class before the package is opened, so no
					// dialog appears while reading it.
					Installer.SetInternalUI(InstallUIOptions.Silent);

					using (var session = Installer.OpenPackage(packagePath, true))
					{
						Path = packagePath;
						FileInfo info = new FileInfo(packagePath);
						Size = info.Length;
						var productName = session.Database.ExecuteStringQuery("SELECT Value FROM Property WHERE Property='TS_PROP_PRODUCTNAME_VERSION'");
						DisplayName = productName[0];
						Description = productName[0];
						Removable = false;
						var thisVersion = session.Database.ExecuteStringQuery("SELECT Value FROM Property WHERE Property='TS_PROP_THIS_VERSION'");
						// For example, "5.1.0.1234" gives RTMBuild 1234.
						System.Version thisver = new System.Version(thisVersion[0]);
						RTMBuild = thisver.Revision;
						Version = thisVersion[0];
						var moreInfo = session.Database.ExecuteStringQuery("SELECT Value FROM Property WHERE Property='ARPURLINFOABOUT'");
						try
						{
							DescriptionURL = new Uri(moreInfo[0]);
						}
						catch
						{
							//bad URL in pack
						}
						Sequence = new System.Version("1.0.0.0");
						DeploymentType = 6;
						Deployed = info.CreationTime;
						IsBad = false;
						IsCritical = false;
						UpdateNum = 0;
					}
				}
				catch
				{

				}
			}
			else
			{
				// This branch has no outer catch, so a missing metadata row or an unparsable GUID
				// or sequence throws out of the constructor.
				using (var package = new PatchPackage(packagePath))
				{
					Path = packagePath;
					FileInfo info = new FileInfo(packagePath);
					Size = info.Length;
					// Only the first target product code is kept.
					TargetProductCode = new Guid(package.GetTargetProductCodes()[0]);
					UpdateCode = new Guid(package.PatchCode);
					var displayName = package.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='DisplayName'");
					DisplayName = displayName[0];
					var description = package.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='Description'");
					Description = description[0];
					var removalAllowed = package.ExecuteIntegerQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='AllowRemoval'");
					// Any nonzero AllowRemoval value makes the patch removable.
					Removable = removalAllowed[0] != 0;
					var sequence = package.ExecuteStringQuery("SELECT Sequence FROM MsiPatchSequence");
					Sequence = new System.Version(sequence[0]);
					var infoURL = package.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='MoreInfoURL'");
					try
					{
						DescriptionURL = new Uri(infoURL[0]);
					}
					catch
					{
						//bad URL in pack
					}
					// Optional Key/Value rows override properties one key at a time, and key
					// matching is case-sensitive. A parse failure ends the block silently, so keys
					// checked after it are never read. For example, a bad RTMBUILD leaves
					// DEPLOYED, ISBAD, ISCRITICAL and UPDATENUM at their defaults.
					if (package.Tables.Contains("_QuadaRo"))
					{
						try {
							var keys = package.ExecuteStringQuery("SELECT `Key` FROM `_QuadaRo`");
                        
							if( keys != null)
							{
								if(keys.Contains("DeploymentType"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'DeploymentType'");
									if(value != null)
									{
										DeploymentType = int.Parse(value[0]);
									}
								}

								if (keys.Contains("VERSION"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'VERSION'");
									if(value != null)
									{
										Version = value[0];
									}
								}

								if (keys.Contains("RTMBUILD"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'RTMBUILD'");
									if(value != null)
									{
										RTMBuild = int.Parse(value[0]);
									}
								}

								if (keys.Contains("DEPLOYED"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'DEPLOYED'");
									if(value != null)
									{
										Deployed = System.DateTime.Parse(value[0]);
									}
								}

								if (keys.Contains("ISBAD"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'ISBAD'");
									if(value != null)
									{
										// Only the first character is compared after lowering
										// case, so "t" or "true" gives true and any other text
										// gives false. An empty value throws, and the catch below
										// absorbs it.
										IsBad = value[0].ToLower()[0] == 't'; //"True" "False"
									}
								}

								if (keys.Contains("ISCRITICAL"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'ISCRITICAL'");
									if(value != null)
									{
										IsCritical = value[0].ToLower()[0] == 't'; //"True" "False"
									}
								}

								if (keys.Contains("UPDATENUM"))
								{
									var value = package.ExecuteStringQuery("SELECT `Value` FROM `_QuadaRo` WHERE `Key` = 'UPDATENUM'");
									if(value != null)
									{
										UpdateNum = int.Parse(value[0]);
									}
								}
							}
						}
						catch{}	
					}

					if (package.Tables.Contains("_QuadaRoCOMReg"))
					{
						try{
							// Each returned string is parsed as a Version. A bad entry stops the
							// loop and leaves the list with the entries parsed before it.
							var versions = package.ExecuteStringQuery("SELECT * FROM _QuadaRoCOMReg");
							RegisterVersions = new List<System.Version>();
							foreach (string s in versions)
							{
								RegisterVersions.Add(new System.Version(s));
							}
						}
						catch{}
					}

				}
			}
		}

		public DateTime Deployed { get; private set; }

		public Guid TargetProductCode { get; private set; }
		
		public Guid UpdateCode { get; private set; }

		/// <summary>
		/// Unlike most properties here, DisplayName can be changed after construction.
		/// </summary>
		public string DisplayName
		{
			get { return _displayname; }
			set { _displayname = value; }
		}


		public int DeploymentType { get; private set; }

		public int UpdateNum { get; private set; }

		public bool Removable { get; private set; }

		public System.Version Sequence { get; private set; }

		public string Description { get; set; }

		public Uri DescriptionURL { get; set; }

		public string Path { get; private set; }

		public long Size { get; private set; }

		public int RTMBuild { get; private set; }

		public string Version { get; private set; }

		public List<System.Version> RegisterVersions { get; private set; }

		public bool IsBad { get; private set; }

		public bool IsCritical { get; private set; }

		public override string ToString()
		{
			// Returns a multi-line summary; a null DescriptionURL prints as an empty field.
			return string.Format("Name: {0},\nUpdate Code: {1},\nTarget Code: {2},\nRemovable: {3},\nSequence: {4},\nDescription URL: {5},\nPath: {6},\nRTMBuild: {7},\nVersion: {8}",
								 DisplayName,
								 UpdateCode,
								 TargetProductCode,
								 Removable,
								 Sequence,
								 DescriptionURL,
								 Path,
								 RTMBuild,
								 Version);
		}
	}
}
