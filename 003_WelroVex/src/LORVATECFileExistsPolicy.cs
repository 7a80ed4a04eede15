/*
 * Judges a sync conflict only by whether the given file is present: an empty path or an existing
 * file gives NotSure, a missing file gives LocalWin, and any exception also ends in NotSure.
 */
using System;
using System.IO;

namespace WelroVex
{
    public class LORVATECFileExistsPolicy : ILCCPolicy
    {
        private string m_lorvatecFilePath;
        public LORVATECFileExistsPolicy(string lorvatecFilePath)
        {
            m_lorvatecFilePath = lorvatecFilePath;
        }

        public eLCCResult Adjudge()
        {
            try
            {
                if (string.IsNullOrEmpty(m_lorvatecFilePath))
                {
                    return eLCCResult.NotSure;
                }
                if (!File.Exists(m_lorvatecFilePath))
                {
                    return eLCCResult.LocalWin;
                }
            }
            catch (Exception)
            { }
            return eLCCResult.NotSure;
            
        }
    }
}
