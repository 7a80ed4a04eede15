/*
 * Appends, reads and removes a fixed-length trailer at the end of a seekable stream: an 8-byte
 * marker followed by a DateTime in its ToBinary form, stored as 8 little-endian bytes.
 * GetTimeStamp reads the last 16 bytes, checks the marker and decodes the value. TimeStamp caches
 * a non-zero result, TimeStampDate turns it into a DateTime, and HasTimeStamp also limits that
 * date to an accepted range. The instance methods work on the wrapped stream in place. The static
 * ...AndWriteTo methods first copy a source into a destination and then stamp or unstamp the copy.
 * Many failure paths return null or skip the write instead of throwing.
 */
using System;
using System.IO;

namespace WelroVex
{
    internal class LORVATECTimeStampHelper
    {
        /// <summary>
        /// Stream that every instance method reads or writes; this class neither opens nor disposes
        /// it.
        /// </summary>
        private Stream m_stream;
        /// <summary>
        /// Cached raw stamp. 0 means not found yet, so a stream without a stamp is read again on
        /// every access.
        /// </summary>
        private long m_stamp;
        /// <summary>
        /// Marker bytes written just before the 8 time bytes; GetTimeStamp compares the first
        /// sCYVOVELStampMarkLen bytes of the trailer against them.
        /// </summary>
        private static readonly byte[] sCYVOVELStampMark = new byte[] { 90, 67, 65, 68, 77, 97, 114, 107 };//CYVOVELMark
        private static readonly int sCYVOVELStampMarkLen = sCYVOVELStampMark.Length;
        /// <summary>
        /// Lower bound used by HasTimeStamp: a decoded date must be later than this to count.
        /// </summary>
        private static readonly DateTime sCheckDate = new DateTime(2013, 7, 1);

        public LORVATECTimeStampHelper(Stream stream)
        {
            m_stream = stream;
        }

        #region 公有方法
        public DateTime? AddTimeStamp(DateTime time)
        {
            // Writes only when no valid stamp is found, so calling this twice does not add a
            // second trailer through this path.
            if (!HasTimeStamp)
            {
                ForceAddTimeStamp(time);
            }
            // When no stamp was found before, the zero result was not cached, so this read goes
            // back to the stream and finds the trailer just written; if the write was skipped, it
            // returns null.
            return TimeStampDate;
        }

        public static DateTime? AddTimeStampAndWriteTo(Stream srcStream,
                                                       DateTime time,
                                                       Stream writeTo)
        {
            if (srcStream == null || writeTo == null)
            {
                return null;
            }
            // The destination must be seekable because the stamp is appended by seeking to its end
            // and is read back from there.
            if (!srcStream.CanRead || !writeTo.CanWrite || !writeTo.CanSeek)
            {
                return null;
            }

            LORVATECTimeStampHelper timeStamp = new LORVATECTimeStampHelper(srcStream);
            // A source that already carries a valid stamp is refused, so this method does not
            // stamp a stream twice.
            if (timeStamp.HasTimeStamp)
            {
                return null;
            }
            // StreamMove rewinds the source, so the position that the stamp check above left at
            // the end does not matter.
            if (!StreamMove(srcStream, writeTo))
            {
                return null;
            }

            // A new helper is made for the destination so that no cached value from the source
            // instance carries over.
            timeStamp = new LORVATECTimeStampHelper(writeTo);
            return timeStamp.AddTimeStamp(time);
        }

        public void ForceAddTimeStamp(DateTime time)
        {
            if (m_stream != null && m_stream.CanWrite && m_stream.CanSeek)
            {
                long streamLen = m_stream.Length;
                // ToBinary packs Kind and Ticks into one long, so FromBinary can restore the same
                // DateTime when reading.
                long binTime = time.ToBinary();

                byte[] binTimeOut = new byte[8];
                bool bConvert = ConvertToBytes(binTime, binTimeOut);
                if (bConvert)
                {
                    // The trailer is the marker followed by the 8 time bytes, 16 bytes in all.
                    int len = sCYVOVELStampMarkLen + 8;
                    byte[] bin2Write = new byte[len];

                    for (int i = 0; i < sCYVOVELStampMarkLen; i++)
                    {
                        bin2Write[i] = sCYVOVELStampMark[i];
                    }
                    for (int i = sCYVOVELStampMarkLen; i < len; i++)
                    {
                        bin2Write[i] = binTimeOut[i - sCYVOVELStampMarkLen];
                    }

                    try
                    {
                        // Writes only if seeking to the end lands exactly at the length read
                        // earlier, so the trailer starts at the old end of the stream. Any
                        // exception from the seek or the write is swallowed.
                        if (streamLen == m_stream.Seek(0, SeekOrigin.End))
                        {
                            m_stream.Write(bin2Write, 0, len);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public bool HasTimeStamp
        {
            get
            {
                DateTime? time = this.TimeStampDate;
                if (!time.HasValue)
                {
                    return false;
                }
                var time2Check = time.Value;
                // A trailer counts only if its date is after sCheckDate and at most one day past
                // the current UTC time, so a matching marker with a date outside that range is
                // treated as no stamp.
                return time2Check > sCheckDate && time2Check <= DateTime.UtcNow.AddDays(1);
            }
        }

        public long TimeStamp
        {
            get
            {
                // Zero means both "not read yet" and "no stamp", so only a stamp that was found is
                // cached.
                if (m_stamp == 0)
                {
                    m_stamp = GetTimeStamp();
                }
                return m_stamp;
            }
        }

        public DateTime? TimeStampDate
        {
            get
            {
                try
                {
                    // FromBinary throws for bit patterns it cannot decode. That exception, and any
                    // IO exception raised while reading the trailer inside TimeStamp, ends in
                    // null.
                    if (TimeStamp != 0)
                    {
                        return DateTime.FromBinary(TimeStamp);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public DateTime? RemoveTimeStamp()
        {
            if (m_stream == null)
            {
                return null;
            }
            if (!HasTimeStamp)
            {
                return null;
            }
            DateTime? time = this.TimeStampDate;
            // Shortening the stream by 16 bytes drops exactly the trailer that HasTimeStamp just
            // validated at the end.
            long newSize = m_stream.Length - (sCYVOVELStampMarkLen + 8);
            if (newSize < 0)
            {
                return null;
            }
            m_stream.SetLength(newSize);

            return time;
        }

        public static DateTime? RemoveTimeStampAndWriteTo(Stream srcStream,
                                                          Stream writeTo)
        {
            if (srcStream == null || writeTo == null)
            {
                return null;
            }
            if (!srcStream.CanRead || !writeTo.CanWrite || !writeTo.CanSeek)
            {
                return null;
            }

            LORVATECTimeStampHelper timeStamp = new LORVATECTimeStampHelper(srcStream);
            // Only a source with a valid stamp is copied. The copy is then truncated, so the
            // source itself is left unchanged.
            if (!timeStamp.HasTimeStamp)
            {
                return null;
            }
            if (!StreamMove(srcStream, writeTo))
            {
                return null;
            }

            timeStamp = new LORVATECTimeStampHelper(writeTo);
            return timeStamp.RemoveTimeStamp();
        }

        #endregion

        #region 保护方法

        protected static bool ConvertToBytes(long value, byte[] bin)
        {
            if (bin == null || bin.Length < 8)
            {
                return false;
            }
            // Bytes are stored little-endian: byte i holds bits 8i to 8i+7, so 0x0102 gives 02 01
            // 00 00 00 00 00 00.
            ulong uValue = (ulong)value;
            for (int i = 0; i < 8; i++)
            {
                ulong temp = 0xFF & (uValue >> (i * 8));
                bin[i] = (byte)(temp);
            }
            return true;
        }

        protected static long ConvertToLong(byte[] bin)
        {
            // Exactly 8 bytes are required; anything else yields 0, which callers treat as no
            // stamp.
            if (bin == null || bin.Length != 8)
            {
                return 0;
            }

            ulong value = 0;
            for (int i = 0; i < 8; i++)
            {
                ulong temp1 = bin[i];
                ulong temp2 = 0xff & temp1;

                temp2 <<= (i * 8);
                value += temp2;
            }

            return (long)value;
        }

        protected long GetTimeStamp()
        {
            if (m_stream == null || !m_stream.CanSeek)
            {
                return 0;
            }

            long streamLen = m_stream.Length;
            int nLen = sCYVOVELStampMarkLen + 8;
            // pos is where the 16-byte trailer would start; reading the trailer leaves the stream
            // position at its end.
            long pos = streamLen - nLen;
            byte[] bin = new byte[nLen];
            if (pos != m_stream.Seek(pos, SeekOrigin.Begin))
            {
                return 0;
            }
            if (nLen != m_stream.Read(bin, 0, nLen))
            {
                return 0;
            }

            // Any byte that differs from the marker means the stream has no trailer, and 0 is
            // returned.
            for (int i = 0; i < sCYVOVELStampMarkLen; i++)
            {
                if (bin[i] != sCYVOVELStampMark[i])
                {
                    bin = null;
                    return 0;
                }
            }

            byte[] bin2 = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                bin2[i] = bin[i + sCYVOVELStampMarkLen];
            }

            long value = ConvertToLong(bin2);
            bin = null;
            bin2 = null;
            return value;
        }

        protected static bool StreamMove(Stream srcStream, Stream destStream)
        {
            if (srcStream != null && destStream != null)
            {
                // Both streams must be usable from position 0: the source readable, the
                // destination writable, and each seekable unless it is already at the start.
                if (!srcStream.CanRead || (srcStream.Position != 0 && !srcStream.CanSeek) ||
               !destStream.CanWrite || (destStream.Position != 0 && !destStream.CanSeek))
                {
                    return false;
                }

                byte[] bin = new byte[1024];
                try
                {
                    if (srcStream.Seek(0, SeekOrigin.Begin) != 0)
                    {
                        return false;
                    }
                    // The destination is rewound only when it is not already at the start, and the
                    // bytes then overwrite it from the beginning.
                    if (destStream.Position != 0 && destStream.Seek(0, SeekOrigin.Begin) != 0)
                    {
                        return false;
                    }

                    int nReadLen = 0;
                    do
                    {
                        // Copies in 1024-byte blocks and stops after the first read that returns
                        // fewer than 1024 bytes; a 2500-byte source takes reads of 1024, 1024 and
                        // 452.
                        nReadLen = srcStream.Read(bin, 0, 1024);
                        if (nReadLen == 0)
                        {
                            break;
                        }
                        destStream.Write(bin, 0, nReadLen);
                    } while (nReadLen >= 1024);

                    return true;
                }
                catch (Exception)
                {
                }
                finally
                {
                    bin = null;
                }
            }
            // Reached for null streams, or when a seek, read or write throws.
            return false;
        }
        #endregion
    }
}
