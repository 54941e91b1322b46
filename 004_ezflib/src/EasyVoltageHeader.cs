/*
 * Builds the header for the voltage function, identified by the "$EZVOLT$" signature and command
 * index 98. Each constructor first obtains three inherited values: the SMI port, the support flag
 * and the buffer's physical address. These come either from live SMI calls or from an entry in the
 * SMI data file. All three constructors then call RetrieveHeaderInfo with those values to fill
 * m_ezsHeader. If any live step returns false, construction stops early and leaves the remaining
 * fields as they were, without throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ezflib
{
    internal class EasyVoltageHeader : EasyFunctionHeader
    {
        private const string STR_EZVOLT_SIGNATURE = "$EZVOLT$";
        /// <summary>
        /// This index is passed to every support, attribute and header query the constructors make.
        /// </summary>
        private const uint CMD_INDEX_EZVOLT = 98;

        /// <summary>
        /// Uses the data file whenever it exists and queries the hardware otherwise.
        /// </summary>
        public EasyVoltageHeader()
        {
            bool bRet = false;

            try
            {
                // Live path: the port must be found first, because both the support query and the
                // attribute query need it.
                if( m_smiDataParser.FileExists == false )
                {
                    bRet = RetrieveSmiPort( ref m_smiPort );
                    if( bRet == false )
                        return;
                    bRet = RetrieveSupportStatus( CMD_INDEX_EZVOLT, m_smiPort, out m_supported );
                    if( bRet == false )
                        return;
                    bRet = RetrieceAttribute( CMD_INDEX_EZVOLT, m_smiPort, out m_bufferPhysicalAddress );
                    if( bRet == false )
                        return;
                }
                else
                {
                    // File path: reads the whole collection, then selects the entry that matches
                    // the voltage signature and copies its port, support flag and buffer address.
                    SmiDataCollection SmiDataCollection = new SmiDataCollection();
                    SmiData SmiData = new SmiData();
                    m_smiDataParser.Read( ref SmiDataCollection );
                    RetrieveSmiData( STR_EZVOLT_SIGNATURE, ref SmiDataCollection, ref SmiData );
                    m_smiPort = SmiData.Port;
                    m_supported = SmiData.Supported;
                    m_bufferPhysicalAddress = SmiData.BufferPhysicalAddress;
                }

                // This runs on both paths, so the header is always read through the same port and
                // address, whichever source supplied them.
                bRet = RetrieveHeaderInfo( CMD_INDEX_EZVOLT, m_smiPort, m_bufferPhysicalAddress, STR_EZVOLT_SIGNATURE, out m_ezsHeader );
                if( bRet == false )
                    return;
            }
            catch( System.Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Passing false forces the live SMI queries even when a data file exists. Passing true
        /// behaves like the parameterless constructor.
        /// </summary>
        public EasyVoltageHeader( bool bSmiDataFile )
        {
            bool bRet = false;

            try
            {
                // This condition is equivalent to "not bSmiDataFile, or no file exists". The file
                // is read only when both are true.
                if( bSmiDataFile == false || ( bSmiDataFile == true && m_smiDataParser.FileExists == false ) )
                {
                    bRet = RetrieveSmiPort( ref m_smiPort );
                    if( bRet == false )
                        return;
                    bRet = RetrieveSupportStatus( CMD_INDEX_EZVOLT, m_smiPort, out m_supported );
                    if( bRet == false )
                        return;
                    bRet = RetrieceAttribute( CMD_INDEX_EZVOLT, m_smiPort, out m_bufferPhysicalAddress );
                    if( bRet == false )
                        return;
                }
                else
                {
                    SmiDataCollection SmiDataCollection = new SmiDataCollection();
                    SmiData SmiData = new SmiData();
                    m_smiDataParser.Read( ref SmiDataCollection );
                    RetrieveSmiData( STR_EZVOLT_SIGNATURE, ref SmiDataCollection, ref SmiData );
                    m_smiPort = SmiData.Port;
                    m_supported = SmiData.Supported;
                    m_bufferPhysicalAddress = SmiData.BufferPhysicalAddress;
                }

                bRet = RetrieveHeaderInfo( CMD_INDEX_EZVOLT, m_smiPort, m_bufferPhysicalAddress, STR_EZVOLT_SIGNATURE, out m_ezsHeader );
                if( bRet == false )
                    return;
            }
            catch( System.Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the port from the caller instead of calling RetrieveSmiPort, but only on the live
        /// path.
        /// </summary>
        public EasyVoltageHeader( bool bSmiDataFile, int smiPort )
        {
            bool bRet = false;

            try
            {
                if( bSmiDataFile == false || ( bSmiDataFile == true && m_smiDataParser.FileExists == false ) )
                {
                    m_smiPort = smiPort;
                    bRet = RetrieveSupportStatus( CMD_INDEX_EZVOLT, m_smiPort, out m_supported );
                    if( bRet == false )
                        return;
                    bRet = RetrieceAttribute( CMD_INDEX_EZVOLT, m_smiPort, out m_bufferPhysicalAddress );
                    if( bRet == false )
                        return;
                }
                else
                {
                    // On this path the smiPort argument is discarded and replaced by the port
                    // stored in the file entry.
                    SmiDataCollection SmiDataCollection = new SmiDataCollection();
                    SmiData SmiData = new SmiData();
                    m_smiDataParser.Read( ref SmiDataCollection );
                    RetrieveSmiData( STR_EZVOLT_SIGNATURE, ref SmiDataCollection, ref SmiData );
                    m_smiPort = SmiData.Port;
                    m_supported = SmiData.Supported;
                    m_bufferPhysicalAddress = SmiData.BufferPhysicalAddress;
                }

                bRet = RetrieveHeaderInfo( CMD_INDEX_EZVOLT, m_smiPort, m_bufferPhysicalAddress, STR_EZVOLT_SIGNATURE, out m_ezsHeader );
                if( bRet == false )
                    return;
            }
            catch( System.Exception )
            {
                throw;
            }
        }
    }
}
