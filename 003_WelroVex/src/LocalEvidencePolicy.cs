using System;
using System.IO;

namespace WelroVex
{
    /// <summary>
    /// Decides between local and cloud data by first comparing timestamps and then, where that is
    /// not conclusive, comparing the evidence file with the registry.
    /// </summary>
    public class LocalEvidencePolicy : ILCCPolicy
    {
        private string m_localEvidencePath;
        private string m_lorvatecFilePath; // for Timestamp Policy to compare the last write time
        private string m_localProfileEntry;
        private FileType m_migTypes;
        public LocalEvidencePolicy(string localXMLFilePath, string lorvatecFilePath, string regProfieEntry, FileType migTypes)
        {
            m_localEvidencePath = localXMLFilePath;
            m_lorvatecFilePath = lorvatecFilePath;
            m_localProfileEntry = regProfieEntry;
            m_migTypes = migTypes;
        }
        public eLCCResult Adjudge()
        {
            try
            {
                // Without a readable evidence file neither sub-policy can run, so the answer is
                // NotSure.
                if (String.IsNullOrEmpty(m_localEvidencePath)) { return eLCCResult.NotSure; }
                if (!File.Exists(m_localEvidencePath)) { return eLCCResult.NotSure; }
                // First, Timestamp Policy could evaluate who wins or some other results
                TimestampPolicy timestampPolicy = new TimestampPolicy(m_localEvidencePath, m_lorvatecFilePath);
                // Then, RegistryPolicy could evaluate who wins or some other results
                LocalRegistryHasModifiedPolicy localRegistryPolicy = new LocalRegistryHasModifiedPolicy(m_localEvidencePath, m_localProfileEntry, m_migTypes);

                // First, Timestamp Policy could evaluate who wins or some other results.
                eLCCResult timestampResult = timestampPolicy.Adjudge();
                // A local win or a broken cloud copy from the timestamp check is final; the
                // registry check is not run in those cases.
                if (eLCCResult.LocalWin == timestampResult  || eLCCResult.CloudBroken == timestampResult)
                    return timestampResult;
                eLCCResult regPolicyResult = localRegistryPolicy.Adjudge();

                switch (timestampResult)
                {
                    // A cloud timestamp win is overturned only when the registry check says the
                    // local data changed; then the two checks conflict and the result is NotSure.
                    case eLCCResult.CloudWin:
                        if (eLCCResult.LocalWin != regPolicyResult)
                            return eLCCResult.CloudWin;     // If local side doesn't win, cloud win.
                        return eLCCResult.NotSure; // local win, but cloud also win, judge too difficult, return just not sure.

                    case eLCCResult.DrawGame:  // If both sides are equal, just return the result of registry checking.
                    case eLCCResult.NotSure: // Timestamp policy not sure, just return RegistryPolicy.;
                    default: // Defalut OK.
                        return regPolicyResult;
                }

            }
            catch (Exception) { }
            // Reached only when an exception was caught, and any error means NotSure.
            return eLCCResult.NotSure;
        }
    }
}
