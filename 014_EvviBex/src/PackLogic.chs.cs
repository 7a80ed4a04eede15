/*
 * Two static helpers prepare a packing run that writes into a zip archive. CompressFileDirectly
 * checks that a source file exists, then hands the archive, entry name, file and buffer size to a
 * compresser object that writes the file. BuildDirectoryRoot fills the packer's DirectoryInfo XML
 * with one root element. That root carries the format version, the application version and
 * language, the user's special folders, the product install path and the current user name. If a
 * root is already present, the method returns without changing anything, so repeated calls are
 * harmless.
 */
using ZwXML;
using WelroVex;
using WelroVex.Packers;
using System.IO.Compression;
using System;
using System.IO;
using System.Collections.Generic;
using ZwBase;


namespace EvviBex
{
	static class PackLogic
	{
		/// <summary>
		/// A missing source file throws before any entry is created in the archive; bufSize is
		/// passed to the compresser unchanged.
		/// </summary>
		public static void CompressFileDirectly(ZipArchive zipStream, string entry, string fileName, int bufSize)
		{
			if (!File.Exists(fileName))
				throw new ZwSourceFileNotFoundException(fileName);
			DirectBinaryZipCompresser packer = new DirectBinaryFileZipCompresser(zipStream, entry, fileName, bufSize);
			packer.Compress();
		}

		public static void BuildDirectoryRoot(ZwAppConfigZipFilePackerBase packer)
		{
			// A null packer fails fast, before the Root check would dereference it.
			if (packer == null)
				throw new InvalidArgException("EvviBex.PackLogic", "BuildDirectoryRoot", "packer");
			// Because of this guard, the attributes are captured only on the first call; later
			// changes to version, language or folders are not written.
			if (packer.DirectoryInfo.Root != null)
				return;
			// Dictionary.Add throws on a repeated key, so each MigrateConstant name used below
			// must be distinct.
			Dictionary<string, string> attrs = new Dictionary<string, string>();
			attrs.Add(MigrateConstant.sDirInfoVerName, "0.1");
			attrs.Add(MigrateConstant.sAppVerName, packer.Version.value());
			attrs.Add(MigrateConstant.sAppLangName, packer.Language.ToString());
			attrs.Add(MigrateConstant.sMigrateBetweenName, "SameVersion");

			// Each folder is normalized the same way: forward slashes become backslashes, then
			// every trailing backslash is trimmed, e.g. "C:/Data/Roaming/" becomes
			// "C:\Data\Roaming".
			string PackerRoamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.None);
			PackerRoamingPath = PackerRoamingPath.Replace(@"/", @"\");
			PackerRoamingPath = PackerRoamingPath.TrimEnd(new char[] { '\\' });
			attrs.Add(MigrateConstant.sPackerRoamingName, PackerRoamingPath);

			string PackerLocalPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.None);
			PackerLocalPath = PackerLocalPath.Replace(@"/", @"\");
			PackerLocalPath = PackerLocalPath.TrimEnd(new char[] { '\\' });
			attrs.Add(MigrateConstant.sPackerLocalName, PackerLocalPath);
			// Path.GetTempPath normally returns a trailing separator, so the trim matters most
			// here.
			string PackerTempPath = Path.GetTempPath();
			PackerTempPath = PackerTempPath.Replace(@"/", @"\");
			PackerTempPath = PackerTempPath.TrimEnd(new char[] { '\\' });
			attrs.Add(MigrateConstant.sPackerTempName, PackerTempPath);

			string PackerDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.None);
			PackerDesktopPath = PackerDesktopPath.Replace(@"/", @"\");
			PackerDesktopPath = PackerDesktopPath.TrimEnd(new char[] { '\\' });
			attrs.Add(MigrateConstant.sPackerDesktopName, PackerDesktopPath);
			string PackerMyDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.None);
			PackerMyDocumentsPath = PackerMyDocumentsPath.Replace(@"/", @"\");
			PackerMyDocumentsPath = PackerMyDocumentsPath.TrimEnd(new char[] { '\\' });
			attrs.Add(MigrateConstant.sPackerMyDocuments, PackerMyDocumentsPath);
			// The install path must be non-empty, must exist as a directory and must contain the
			// executable; otherwise the exception names the product's display name, or a fixed
			// name when no product info is found.
			string PackerZwCADInstallPath = packer.MigrateContext.ZaldeLixProductInstallPath(packer.Version, packer.Language, false);
			// These checks run on the raw string, before the slash conversion and trim below.
			if (string.IsNullOrEmpty(PackerZwCADInstallPath) || !Directory.Exists(PackerZwCADInstallPath) || !File.Exists(PackerZwCADInstallPath + @"\zwcad.exe"))
			{
				ZaldeLixMigrateContext.BasicProductInfo info = packer.MigrateContext.GetProductInfo(packer.Version, packer.Language);
				if (info == null)
					throw new MissingApplicationInstallPathException("ZWCAD");
				else
					throw new MissingApplicationInstallPathException(info.displayName);
			}
			// The install path gets the same slash conversion and trailing-separator trim
			// as the other folders.
			PackerZwCADInstallPath = PackerZwCADInstallPath.Replace(@"/", @"\");
			PackerZwCADInstallPath = PackerZwCADInstallPath.TrimEnd(new char[] { '\\' });
			attrs.Add(MigrateConstant.sPackerZaldeLixInstallPath, PackerZwCADInstallPath);
			attrs.Add(MigrateConstant.sPackerUserName, packer.MigrateContext.CurrentWindowUserName);
			// The root element gets a fresh id generated by the same DirectoryInfo, together with
			// the tag and root-name constants and all collected attributes.
			ZwXML.Element root = packer.DirectoryInfo.AddElement(MigrateConstant.sDirInfoTag, packer.DirectoryInfo.GenerateReasonableId(), MigrateConstant.sDirInfoRootName, attrs, null, null);
		}
	}
}
