using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using LogicNP.CryptoLicensing;
using PelvoNo.Utils;
using Support;

namespace PelvoNo.Licensing
{
    public class CustomCryptoLicense : CryptoLicense
    {
        private bool m_useGatewayAdapter;
        private byte[] mPreferredPhysicalAddress;

        public CustomCryptoLicense(bool useGatewayAdapter = false)
        {
            m_useGatewayAdapter = useGatewayAdapter;
            HardwareIdTools.InitPhysicalAddrs();
        }

        public override void InitWebRequest( HttpWebRequest request )
        {
            if ( ! string.IsNullOrEmpty( CryptoLicenseTools.ProxyServer ) )
            {
                // The proxy bypasses local addresses.
                request.Proxy = new WebProxy( CryptoLicenseTools.ProxyServer, true );
            }

            SystemTools.CertPolicyProviders( this, request );
        }

        private byte[] GetPhysicalAddress( bool useGatewayAdapter = false )
        {
            PhysicalAddress nicPhysicalAddress = HardwareIdTools.GetMacAddr( useGatewayAdapter );
            if ( nicPhysicalAddress != null )
            {
                return nicPhysicalAddress.GetAddressBytes();
            }
            return new byte[EmbeddedData.ReadInt32( 19060 )];
        }

        // This method is called by the protected key libraries to
        // generate a unique machine identifier
        public override byte[] GetLocalMachineCode()
        {
            return GetLocalMachineCodeV3();
        }

        private byte[] GetLocalMachineCodeV3()
        {
            byte[] array = ( ( mPreferredPhysicalAddress != null ) ? mPreferredPhysicalAddress : GetPhysicalAddress( m_useGatewayAdapter ) );
            byte[] array2 = null;
            // Any failure while reading CPU or disk identifiers leaves array2 null, so the library
            // default machine code is used.
            try
            {
                array2 = ConvertLong( HardwareIdTools.GetCPUId(), HardwareIdTools.GetMoboSerial(), array );
            }
            catch
            {
            }
            if ( array2 == null || array2.Length == EmbeddedData.ReadInt32( 19064 ) )
            {
                array2 = base.GetLocalMachineCode();
            }
            return array2;
        }

        public bool HaveNewValidMachineCode()
        {
            if ( HaveActivationInformation() )
            {
                // True only when activation data exists and the current machine code matches the
                // stored one.
                return GetLocalMachineCode().IsEqualTo( this.ActivationFileInformation.MachineCodeBytes );
            }
            return false;
        }

        /// <summary>
        /// A licence for the Obmelor MDP edition.
        /// </summary>
        public bool IsObmelorMDP
        {
            get { return IsFeatureLicensed( (int) LicenseFeatures.ObmelorMDP, true ); }
        }

        /// <summary>
        /// The machine code of the Obmelor edition, which is taken from the first adapter rather
        /// than the gateway's.
        /// </summary>
        public string ObmelorMachineCode
        {
            get { return GetMachineCodeString( false ); }
        }

        /// <summary>
        /// The licence was issued for a machine code other than the Obmelor one, so it has to be
        /// requested again under that code.
        /// </summary>
        public bool IsObmelorUpdateRequired
        {
            get { return ObmelorMachineCode != this.MachineCodeString; }
        }

        /// <summary>
        /// The e-mail and the user key that the licence's user data carries, laid out as
        /// FormatUserData reads it ("user:key,e-mail"); empty where the licence has none.
        /// </summary>
        public string email
        {
            get { string[] fields = UserData.Split( ',' ); return fields.Length > 1 ? fields[1] : string.Empty; }
        }

        public string user_key
        {
            get { string[] user = UserData.Split( ',' )[0].Split( ':' ); return user.Length > 1 ? user[1] : string.Empty; }
        }

        /// <summary>
        /// The status exception of the open licence, for the debug log; empty without one.
        /// </summary>
        public static string GetStatusExceptionDebugDetail()
        {
            CustomCryptoLicense license = CryptoLicenseTools.license;
            return license == null || string.IsNullOrEmpty( license.StatusException ) ? string.Empty : license.StatusException;
        }

        public string GetMachineCodeString( bool useGatewayAdapter = false )
        {
            if ( m_useGatewayAdapter == useGatewayAdapter )
            {
                return this.MachineCodeString;
            }

            // The flag is swapped only while the code string is read, then restored, so the
            // instance keeps its configured adapter choice.
            bool oldUseGatewayAdapter = m_useGatewayAdapter;
            m_useGatewayAdapter = useGatewayAdapter;
            string ret = this.MachineCodeString;
            m_useGatewayAdapter = oldUseGatewayAdapter;
            return ret;
        }

        public List<string> GetAllPossibleMachineCodes()
        {
            var retval = new List<string>();

            foreach ( var   item in HardwareIdTools.MacAddrs )
            {
                // MachineCodeString is built from GetLocalMachineCode, which uses this address in
                // place of the detected adapter, giving one code per known MAC.
                mPreferredPhysicalAddress = item.Key.GetAddressBytes();
                string code = this.MachineCodeString;
                retval.Add( code );
            }

            // Clearing the override lets later machine codes use the detected adapter again.
            mPreferredPhysicalAddress = null;

            return retval;
        }

        private byte[] ConvertLong( byte[] cpuId, byte[] diskDriveSerialNumber, byte[] physicalAddress )
        {
            // The code is length-prefixed fields in a fixed order: MAC, CPU id, disk serial. For
            // example, a 6-byte MAC, 8-byte CPU id and 4-byte serial give 6+8+4+1 = 19 bytes plus
            // two more prefixes. Each field must be at most 255 bytes for its one-byte prefix to
            // hold its length.
            byte[] array = new byte[physicalAddress.Length + cpuId.Length + diskDriveSerialNumber.Length + 1];
            array[0] = (byte) physicalAddress.Length;
            Buffer.BlockCopy( physicalAddress, 0, array, 1, physicalAddress.Length );
            array[physicalAddress.Length + 1] = (byte) cpuId.Length;
            Buffer.BlockCopy( cpuId, 0, array, physicalAddress.Length + 2, cpuId.Length );
            array[physicalAddress.Length + cpuId.Length + 2] = (byte) diskDriveSerialNumber.Length;
            Buffer.BlockCopy( diskDriveSerialNumber, 0, array, physicalAddress.Length + cpuId.Length + 3, diskDriveSerialNumber.Length );
            return array;
        }
    }
}
