/*
 * Maps a UNC share to a local drive letter, and removes such a mapping, through the Windows
 * mpr.dll networking API. MapUNCPathToLocal fills a NETRESOURCE that describes a disk resource and
 * calls WNetAddConnection2A with the given user and password. DisconnectMapPath cancels a mapping
 * by its local name. Both turn a non-zero API result into an exception whose text shows the code
 * as a WNetAddConnection2ReturnCode name.
 */
using System;
using System.Runtime.InteropServices;

namespace Utility.Support
{
    /// <summary>
    /// Summary description for WNetConnection.
    /// </summary>
    public class WNetConnection
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order the native structure expects. Because
        /// the A entry points are used, the strings are marshalled as ANSI.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        /// <summary>
        /// Passed as dwFlags so Windows records the mapping in the user profile, and as the cancel
        /// flag so it is removed from the profile too.
        /// </summary>
        const int CONNECT_UPDATE_PROFILE = 1;
        const int RESOURCETYPE_DISK = 1;

        //错误代码（见于http://msdn.microsoft.com/library/en-us/debug/base/system_error_codes.asp）
        public enum WNetAddConnection2ReturnCode
        {
            NO_ERROR = 0,
            ERROR_ACCESS_DENIED = 5,
            ERROR_ALREADY_ASSIGNED = 85,
            ERROR_BAD_DEV_TYPE = 66,
            ERROR_BAD_DEVICE = 1200,
            ERROR_BAD_NET_NAME = 67,
            ERROR_BAD_PROFILE = 1206,
            ERROR_BAD_PROVIDER = 1204,
            ERROR_BUSY = 170,
            ERROR_CANCELLED = 1223,
            ERROR_CANNOT_OPEN_PROFILE = 1205,
            ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
            ERROR_EXTENDED_ERROR = 1208,
            ERROR_INVALID_PASSWORD = 86,
            ERROR_NO_NET_OR_BAD_PATH = 1203,
            ERROR_NO_NETWORK = 1222
        }

        //API------------------
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2A", SetLastError = true)]
        private static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, [MarshalAs(UnmanagedType.LPStr)]string lpPassword, [MarshalAs(UnmanagedType.LPStr)]string lpUserName, int dwFlags);

        /// <summary>
        /// The ANSI cancel function. Its last argument says whether to force the disconnect even
        /// when files are still open on it.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2A", SetLastError = true)]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, int fForce);
        
        public WNetConnection()
        {
        }

        public static string MapUNCPathToLocal(string _unc, string _name, string _pwd)
        {
            // Every call maps to drive Y:, and the result is that fixed name, not a free letter.
            string _local = "Y:";

            NETRESOURCE MyNetResource = new NETRESOURCE();

            MyNetResource.dwType = RESOURCETYPE_DISK;
            MyNetResource.lpRemoteName = _unc;
            MyNetResource.lpLocalName  = _local;

            // The native int result is cast to the enum; a code the enum does not list still
            // prints as its number in the message.
            WNetAddConnection2ReturnCode returnCode = (WNetAddConnection2ReturnCode)WNetAddConnection2(ref MyNetResource, _pwd, _name, CONNECT_UPDATE_PROFILE);

            if (returnCode != WNetAddConnection2ReturnCode.NO_ERROR)
            {
                throw new Exception("UNC映射连接WNetAddConnection失败,错误代码：" + returnCode);
            }

            return _local;
        }

        public static bool DisconnectMapPath(string _mappedPath)
        {
            // A force value of 0 lets Windows refuse the disconnect while files are open, and that
            // refusal surfaces as an exception here.
            WNetAddConnection2ReturnCode returnCode = (WNetAddConnection2ReturnCode)WNetCancelConnection2(_mappedPath, CONNECT_UPDATE_PROFILE, 0);

            if (returnCode != WNetAddConnection2ReturnCode.NO_ERROR)
            {
                throw new Exception("UNC断开连接DisconnectMapPath失败,错误代码：" + returnCode);
            }

            // Only success reaches this line; every failure throws, so the method never returns
            // false.
            return true;
        }
    }
}
