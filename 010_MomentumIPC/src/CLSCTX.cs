/// <summary>
/// Flags mirrors the native CLSCTX bit set and uses uint to match its DWORD. Each named value is a
/// single bit, so values combine with |. The numbers must stay as they are because they are passed
/// to native activation calls.
/// </summary>
[global::System.FlagsAttribute()]
public enum CLSCTX : uint
{

    CLSCTX_INPROC_SERVER = 1,

    CLSCTX_INPROC_HANDLER = 2,

    CLSCTX_LOCAL_SERVER = 4,

    CLSCTX_INPROC_SERVER16 = 8,

    /// <summary>
    /// From this value on, each bit doubles the previous one; the hex comment shows the same bit.
    /// </summary>
    CLSCTX_REMOTE_SERVER = 16, // 0x00000010

    CLSCTX_INPROC_HANDLER16 = 32, // 0x00000020

    /// <summary>
    /// The reserved bits keep their positions so that later members line up with the native values.
    /// </summary>
    CLSCTX_RESERVED1 = 64, // 0x00000040

    CLSCTX_RESERVED2 = 128, // 0x00000080

    CLSCTX_RESERVED3 = 256, // 0x00000100

    CLSCTX_RESERVED4 = 512, // 0x00000200

    CLSCTX_NO_CODE_DOWNLOAD = 1024, // 0x00000400

    CLSCTX_RESERVED5 = 2048, // 0x00000800

    CLSCTX_NO_CUSTOM_MARSHAL = 4096, // 0x00001000

    CLSCTX_ENABLE_CODE_DOWNLOAD = 8192, // 0x00002000

    CLSCTX_NO_FAILURE_LOG = 16384, // 0x00004000

    CLSCTX_DISABLE_AAA = 32768, // 0x00008000

    CLSCTX_ENABLE_AAA = 65536, // 0x00010000

    CLSCTX_FROM_DEFAULT_CONTEXT = 131072, // 0x00020000

    /// <summary>
    /// 1 | 2 = 3, in-process server or handler.
    /// </summary>
    CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,

    /// <summary>
    /// 1 | 4 | 16 = 21, covering in-process, local and remote servers.
    /// </summary>
    CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,

    /// <summary>
    /// 21 | 2 = 23. The 16-bit and reserved bits are not included, so "all" here means those five
    /// activation kinds only.
    /// </summary>
    CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
}
