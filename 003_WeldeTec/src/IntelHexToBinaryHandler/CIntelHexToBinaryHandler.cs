/*
 * Reads Intel HEX text from a stream line by line and decodes each record into a 64 KiB image held
 * in m_oMemBuffer, flagging every byte that a record wrote. bReadHexFile hands each line to
 * bParseTextLineIntoBinaryBuffer, which checks the line's format and checksum, then either stores
 * data bytes or updates the segment or linear base address. Those bases live in fields that
 * persist across lines, so an address record affects every data record that follows it. Reading
 * stops at the first line that fails parsing.
 */
using System;
using System.IO;

namespace IntelHexToBinaryHandler
{
    class CIntelHexToBinaryHandler
    {
        /// <summary>
        /// Decoded image; allocated by the constructor and written by the parser through a ref
        /// argument.
        /// </summary>
        public tProcessorCode m_oMemBuffer;

        //
        //CONSTANTS

        protected enum eHexRecordTypes
        {
            /// <summary>
            /// Member values match the record type codes 0 to 5 carried in characters 7 and 8 of a
            /// line, which the parser casts straight to this enum.
            /// </summary>
            eHEX_DATA,
            eHEX_END_OF_FILE,
            eHEX_EXT_SEG_ADDR,
            eHEX_START_SEG_ADDR,
            eHEX_EXT_LIN_ADDR,
            eHEX_START_LIN_ADDR,
            eHEX_NUM_RECORD_TYPES
        }

        /// <summary>
        /// Starting length of the extra-bytes array allocated in bInitializeMemoryBuffer.
        /// </summary>
        public const int eNUMEXTRABYTES = 13;
        /// <summary>
        /// Fill value for addresses no data record has written.
        /// </summary>
        public const int eNULLCODEBYTE = 0xff;
        public const int eMEMORYBUFFERSIZE = (64*1024);

        //
        //STRUCTS
        
        public struct tBinaryBuffer
        {
            public byte[]  m_ucData;
            /// <summary>
            /// Parallel to m_ucData: true where a data record wrote a byte, so a real 0xFF can be
            /// told apart from untouched fill.
            /// </summary>
            public bool[]  m_bGetFlag;
        };

        public struct tExtraBytesBuffer
        {
            public byte m_bByte;
            /// <summary>
            /// Absolute address of a byte that did not fit inside the main buffer.
            /// </summary>
            public long m_lAddress;
        };

        public struct tProcessorCode
        {
            public tBinaryBuffer  m_oMemoryBuffer;
            public uint m_uMemSize;
            public tExtraBytesBuffer[] m_oExtraBytesBuffer;
            public ushort m_uExtraBytesCount;
        };

        //
        //VARIABLES

        private long m_lSBA;
        /// <summary>
        /// m_lSBA holds a segment base (record value shifted left 4) and m_lULBA an upper linear
        /// base (shifted left 16); both start at zero and keep their value for all later lines.
        /// </summary>
        private long m_lULBA;

        //
        //CONSTRUCTOR

        public CIntelHexToBinaryHandler()
        {
            // Buffers must exist before bReadHexFile writes into them by index.
            bInitializeMemoryBuffer(ref m_oMemBuffer);
        }
        
        // 
        //PUBLIC FUNCTIONS

        public bool bInitializeMemoryBuffer(ref tProcessorCode oBuffer)
        {
            bool bSuccess = true;

            // Both arrays get 65536 entries, one per address from 0x0000 to 0xFFFF.
            oBuffer.m_uMemSize = eMEMORYBUFFERSIZE;
            oBuffer.m_oMemoryBuffer.m_ucData = new byte[oBuffer.m_uMemSize];    
            oBuffer.m_oMemoryBuffer.m_bGetFlag = new bool[oBuffer.m_uMemSize];

            for(int i=0; i < oBuffer.m_oMemoryBuffer.m_ucData.Length; i++)
            {
                oBuffer.m_oMemoryBuffer.m_ucData[i] = eNULLCODEBYTE;
                oBuffer.m_oMemoryBuffer.m_bGetFlag[i] = false;
            }

            oBuffer.m_uExtraBytesCount = 0;

            oBuffer.m_oExtraBytesBuffer = new tExtraBytesBuffer[eNUMEXTRABYTES];

            for (int i = 0; i < eNUMEXTRABYTES; i++)
            {
                oBuffer.m_oExtraBytesBuffer[i].m_bByte = 0;
                oBuffer.m_oExtraBytesBuffer[i].m_lAddress = 0;
            }

            return bSuccess;
        }

        // 
        //PRIVATE FUNCTIONS

        private bool bParseTextLineIntoBinaryBuffer(string sLine, ref tProcessorCode oBuffer)
        {
            int i = 0;
            int uRecordLength = 0;
            int uLoadOffset = 0;
            eHexRecordTypes eRecordType = eHexRecordTypes.eHEX_END_OF_FILE;
            int uCheckSum = eNULLCODEBYTE;
            long lAbsoluteAddress = 0;
            bool bError = false;
            
            // The shortest valid record is ':' plus five hex byte pairs (length, two offset bytes,
            // type, checksum), 11 characters, and any record length is odd, e.g. ":00000001FF".
            if (sLine.Length < 11 || (sLine.Length % 2) == 0 || sLine[0] != ':') { bError = true; }

            if (!bError)
            {
                for (i = 1; i < sLine.Length; i++)
                {
                    if(!Uri.IsHexDigit(sLine[i])) { bError = true; }
                }
            }
            
            if (!bError)
            {    
                // Adds every byte including the checksum; a correct line sums to a multiple of
                // 0x100, e.g. 0x00+0x00+0x00+0x01+0xFF = 0x100 leaves remainder 0.
                uCheckSum = 0;
                for (i = 1; i < sLine.Length; )
                {
                    uCheckSum = uCheckSum + (Uri.FromHex(sLine[i++])*16 + Uri.FromHex(sLine[i++]));
                }

                if ((uCheckSum%0x0100) != 0)
                {
                    bError = true;
                }
            }

            if (!bError)
            {
                uRecordLength = (Uri.FromHex(sLine[1])*16 + Uri.FromHex(sLine[2]));
                uLoadOffset = (Uri.FromHex(sLine[3])*16*16*16 + Uri.FromHex(sLine[4])*16*16 + Uri.FromHex(sLine[5])*16 + Uri.FromHex(sLine[6]));
                eRecordType = (eHexRecordTypes)(Uri.FromHex(sLine[7])*16 + Uri.FromHex(sLine[8]));

                // The data field must hold exactly two characters per declared byte, e.g. length
                // 0x10 needs 11 + 32 = 43 characters.
                if (sLine.Length != 11 + uRecordLength * 2)
                {
                    bError = true;
                }
                else if ((eRecordType == eHexRecordTypes.eHEX_EXT_SEG_ADDR || eRecordType == eHexRecordTypes.eHEX_EXT_LIN_ADDR) && uRecordLength < 2)
                {
                    // Address records read four hex digits at positions 9 to 12, which only exist
                    // when at least two data bytes are present.
                    bError = true;
                }
            }

            if (!bError)
            {
                switch (eRecordType)
                {
                    case eHexRecordTypes.eHEX_DATA:
                        if (uRecordLength > 0)
                        {
                            // A non-zero segment base wins over the linear base, e.g. m_lSBA
                            // 0x1000 with offset 0x0020 gives 0x1020; with both zero the offset is
                            // used as is.
                            if (m_lSBA != 0)
                            {
                                lAbsoluteAddress = m_lSBA + uLoadOffset;
                            }
                            else
                            {
                                lAbsoluteAddress = m_lULBA + uLoadOffset;
                            }

                            // A record that would run past the end of the 64 KiB buffer is stored
                            // byte by byte in the extra-bytes array, each with its own absolute
                            // address.
                            if ((lAbsoluteAddress + uRecordLength) > m_oMemBuffer.m_uMemSize)
                            {                                
                                for (i = 0; i < uRecordLength; i++)
                                {
                                    if (m_oMemBuffer.m_uExtraBytesCount > 0)
                                    {
                                        // Copies the existing entries aside, grows the array by
                                        // one slot and copies them back, so the array length
                                        // follows the count.
                                        tExtraBytesBuffer[] tmpExtraBytesBuffer = new tExtraBytesBuffer[m_oMemBuffer.m_uExtraBytesCount];
                                        for (int j = 0; j < m_oMemBuffer.m_uExtraBytesCount; j ++)
                                        {
                                            tmpExtraBytesBuffer[j].m_lAddress = oBuffer.m_oExtraBytesBuffer[j].m_lAddress;
                                            tmpExtraBytesBuffer[j].m_bByte = oBuffer.m_oExtraBytesBuffer[j].m_bByte;
                                        }

                                        //realloc the memorysize of the struct if need be
                                        m_oMemBuffer.m_uExtraBytesCount++;
                                        oBuffer.m_oExtraBytesBuffer = new tExtraBytesBuffer[m_oMemBuffer.m_uExtraBytesCount];
                                        for (int j = 0; j < tmpExtraBytesBuffer.Length; j++)
                                        {
                                            oBuffer.m_oExtraBytesBuffer[j].m_lAddress = tmpExtraBytesBuffer[j].m_lAddress;
                                            oBuffer.m_oExtraBytesBuffer[j].m_bByte = tmpExtraBytesBuffer[j].m_bByte;
                                        }
                                    }
                                    else
                                    {
                                        oBuffer.m_uExtraBytesCount++;
                                        oBuffer.m_oExtraBytesBuffer = new tExtraBytesBuffer[m_oMemBuffer.m_uExtraBytesCount];
                                    }
                                        
                                    //set the extrabytes buffer
                                    oBuffer.m_oExtraBytesBuffer[m_oMemBuffer.m_uExtraBytesCount - 1].m_lAddress = lAbsoluteAddress + i;
                                    oBuffer.m_oExtraBytesBuffer[m_oMemBuffer.m_uExtraBytesCount - 1].m_bByte = (byte)((Uri.FromHex(sLine[9 + i*2]) * 16) + (Uri.FromHex(sLine[9 + i*2 + 1])));
                                }
                            }
                            else
                            {
                                for (i = 0; i < uRecordLength; i++)
                                {
                                    // Byte i of the data field is built from characters 9+2i and
                                    // 10+2i.
                                    oBuffer.m_oMemoryBuffer.m_ucData[lAbsoluteAddress + i] = (byte)((Uri.FromHex(sLine[9 + i * 2]) * 16) + (Uri.FromHex(sLine[9 + i * 2 + 1])));
                                    oBuffer.m_oMemoryBuffer.m_bGetFlag[lAbsoluteAddress + i] = true;
                                }
                            }
                        }
                        break;
                    case eHexRecordTypes.eHEX_EXT_SEG_ADDR:
                        // Four hex digits form a 16-bit segment value; the shift turns 0x1200 into
                        // base 0x12000 and the mask keeps the low 32 bits.
                        m_lSBA = (Uri.FromHex(sLine[9])*16*16*16 + Uri.FromHex(sLine[10])*16*16 + Uri.FromHex(sLine[11])*16 + Uri.FromHex(sLine[12]));
                        m_lSBA = m_lSBA << 4 & 0x00000000ffffFFF0;
                        break;
                    case eHexRecordTypes.eHEX_EXT_LIN_ADDR:
                        // The 16-bit value becomes the upper half of a 32-bit address, e.g. 0x0001
                        // gives base 0x10000.
                        m_lULBA = (Uri.FromHex(sLine[9])*16*16*16 + Uri.FromHex(sLine[10])*16*16 + Uri.FromHex(sLine[11])*16 + Uri.FromHex(sLine[12]));
                        m_lULBA = m_lULBA << 16 & 0x00000000ffff0000;
                        break;
                    // End-of-file and start-address records change no state, so lines after an
                    // end-of-file record are still parsed.
                    default:
                        break;
                }
            }
            // True means the line was rejected, the opposite sense of bReadHexFile's result.
            return bError;
        }

        //
        //PUBLIC FUNCTIONS

        public bool bReadHexFile(Stream oFile)
        {
            bool bSuccess = true;
            string sLine;
            StreamReader oReader = new StreamReader(oFile);
                        
            // Peek returns -1 once the stream is exhausted, ending the loop.
            while (oReader.Peek() >= 0)
            {
                sLine=oReader.ReadLine();
                if (bParseTextLineIntoBinaryBuffer(sLine, ref m_oMemBuffer))
                {
                    bSuccess = false;
                    break;
                }
            }
            // The caller's stream is closed on both success and early exit.
            oFile.Close();
            return bSuccess;
        }
    }
}
