namespace PelvoNo.Structures;

// Details about these values can be found at
// http://msdn.microsoft.com/en-us/library/windows/desktop/ff569648(v=vs.85).aspx
public enum NdisPhysicalMedium : uint
{
    Unspecified = 0,
    Wireless,
    CableModem,
    /// <summary>
    /// This jumps to 8, skipping 3 to 7; Native_802_11 becomes 9.
    /// </summary>
    WirelessWAN = 8,
    Native_802_11,
    BlueTooth,
    Infiniband,
    WiMAX,
    UWB,
    Ethernet_802_3,
    /// <summary>
    /// This jumps to 16, skipping 15; Other ends at 19.
    /// </summary>
    IRDA = 16,
    WiredWAN,
    WiredConnectionOrientedWAN,
    Other
}
