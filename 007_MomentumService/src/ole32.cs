/*
 * Binds ole32's CoGetClassObject through P/Invoke.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;


public class Ole32
{
    /// <summary>
    /// PreserveSig false turns a failing HRESULT into a thrown exception and returns the requested
    /// riid interface as the result.
    /// </summary>
    [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public static extern object CoGetClassObject(
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
        CLSCTX dwClsContext,
        IntPtr pServerInfo,
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);
}
