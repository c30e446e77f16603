/*
 * Declares the ole32.dll CoGetClassObject entry point, so managed code can get a COM class object
 * for a class ID.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// With PreserveSig false, a failing HRESULT is thrown as an exception and the interface
/// out-parameter becomes the return value; LPStruct passes each Guid by reference.
/// </summary>
public class Ole32
    {
        /// <summary>
        /// Declares the COM function
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms686615(v=vs.85).aspx
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object CoGetClassObject(
                    [In][MarshalAs(UnmanagedType.LPStruct)]  
                    Guid rclsid,
                    CLSCTX dwClsContext,
                    IntPtr pServerInfo,
                    [In][MarshalAs(UnmanagedType.LPStruct)]
                    Guid riid);

    }
