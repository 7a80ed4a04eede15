/*
 * Decides which copy wins by comparing timestamps read from a local evidence file and from the
 * lorvatec file: the later one wins, and equal ones give DrawGame. A local file without a
 * timestamp gives NotSure, a lorvatec file without one gives CloudBroken, and any exception, such
 * as a missing file, gives NotSure.
 */
using System;
using System.IO;

namespace WelroVex
{
    public class TimestampPolicy : ILCCPolicy
    {
        private string m_localEvidencePath;
        private string m_lorvatecFilePath;
        public TimestampPolicy(string localXMLFilePath,string lorvatecFilePath )
        {
            m_localEvidencePath = localXMLFilePath;
            m_lorvatecFilePath = lorvatecFilePath;
        }

        public eLCCResult Adjudge()
        {
            try
            {
                DateTime? d1, d2;
                using (var fs = File.OpenRead(m_localEvidencePath))
                {
                    var localLorvatecTimeStampHelper = new LORVATECTimeStampHelper(fs);
                    if (!localLorvatecTimeStampHelper.HasTimeStamp)
                        return eLCCResult.NotSure;
                        d1 = localLorvatecTimeStampHelper.TimeStampDate;
                }
                using (var fs = File.OpenRead(m_lorvatecFilePath))
                {
                    var cloudLorvatecTimeStampHelper = new LORVATECTimeStampHelper(fs);
                    if (!cloudLorvatecTimeStampHelper.HasTimeStamp)
                        return eLCCResult.CloudBroken;
                    d2 = cloudLorvatecTimeStampHelper.TimeStampDate;
                }
                // The timestamps are nullable, so if a helper reports a timestamp whose date is
                // null, Value throws and the catch turns that into NotSure.
                if (d1.Value > d2.Value)
                    return eLCCResult.LocalWin;
                else if (d1.Value < d2.Value)
                    return eLCCResult.CloudWin;
                else
                    return eLCCResult.DrawGame;
            } catch (Exception) { }

            return eLCCResult.NotSure;
        }
    }
}
