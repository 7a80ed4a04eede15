using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using ZwWinBase;
using ZwXMLWin;
using ZwXML;

namespace WelroVex
{
    /// <summary>
    /// This class checks whether the source product registry entry has been modified.if so, assume the local data
    /// has been modified after the the time of previous saving data operation.
    /// </summary>
    public class LocalRegistryHasModifiedPolicy : ILCCPolicy
    {
        private string m_localEvidencePath;
        private string m_localProfileEntry;
        private FileType m_migTypes;

        public LocalRegistryHasModifiedPolicy(string localXMLFilePath, string regProfieEntry, FileType migTypes)
        {
            m_localEvidencePath = localXMLFilePath;
            m_localProfileEntry = regProfieEntry;
            m_migTypes = migTypes;
        }
        /// <summary>
        /// Compares the evidence file, with its timestamp removed, against the live registry
        /// profile; equal content means DrawGame and any difference means LocalWin.
        /// </summary>
        public eLCCResult Adjudge()
        {
            // The produced temporary file path is only used to store the file with timestamp removed.
            string tmpFile = Path.GetTempFileName();
            try
            {
                // GetTempFileName creates an empty file, so the stripped copy is written into a
                // fresh file.
                using (FileStream fs_tmpFile = File.Open(tmpFile, FileMode.Open, FileAccess.ReadWrite))
                { // at first, the temporary must be an empty file.
                    using (FileStream fs_cisInput = File.OpenRead(m_localEvidencePath))
                    {
                        // copies data from the input "cis" file without the timestamp to temporary file
                        LORVATECTimeStampHelper.RemoveTimeStampAndWriteTo(fs_cisInput, fs_tmpFile);
                    }
                }

                using (ZwXML.Document docLocal = new Document(new SystemRegistryValidatorFactory()))
                {
                    // Retrieve the content of local evidence file cis.
                    using (XMLFileDeserializer d = new XMLFileDeserializer(tmpFile))
                        docLocal.Deserialize(d);

                    // build a document of registry
                    using (Document docReg = new Document(new SystemRegistryValidatorFactory()))
                    {
                        // If the profile key cannot be opened, the exception from reading it is
                        // caught below and the result is NotSure.
                        RegistryKey key = SystemRegistry.OpenRegistry(m_localProfileEntry, true, false);
                        using (SystemRegisterDeserializer d = new SystemRegisterDeserializer(key))
                        {
                            docReg.Deserialize(d);
                            if (docLocal.ContentEqualTo(docReg, false))  // In the case of contant of document is exactly the same.
                                return eLCCResult.DrawGame;
                            // If both registries are different, we just don't know if it is modified from the last writing time,
                            // we assum it is modified by user.
                            else // Document contents are not the same, computer assume it is modified by user.
                            {
                                return eLCCResult.LocalWin;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // The temporary file is removed on every path, including the early returns inside
                // the try block.
                if (!String.IsNullOrEmpty(tmpFile) && File.Exists(tmpFile))
                    File.Delete(tmpFile);
            }
            // Reached only after an exception; read or compare failures give NotSure rather than a
            // verdict.
            return eLCCResult.NotSure;
        }
    }
}
