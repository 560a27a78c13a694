/*
 * Fills a Win32 OSVERSIONINFO structure on any platform. On Windows NT it asks kernel32's
 * GetVersionEx for the values. On any other platform, or when that call fails, it fills the same
 * structure from Environment.OSVersion, so callers read one layout in every case.
 */
using System;
using System.Runtime.InteropServices;

namespace TemplateObjet
{
    // Version et architecture du système (GetVersionEx sous Windows, Environment.OSVersion ailleurs).
    public static class OsVersionHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFO
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool GetVersionEx(ref OSVERSIONINFO Infos);

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static OSVERSIONINFO GetOsInfos()
        {
            OSVERSIONINFO Infos = new OSVERSIONINFO();
            // GetVersionEx reads this size field to learn which structure it was given, so the
            // field must be set before the call.
            Infos.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && GetVersionEx(ref Infos))
                return Infos;
            // Also reached when GetVersionEx returns false; here dwPlatformId holds the .NET
            // PlatformID value and szCSDVersion holds the service-pack text.
            OperatingSystem Os = Environment.OSVersion;
            Infos.dwMajorVersion = Os.Version.Major;
            Infos.dwMinorVersion = Os.Version.Minor;
            Infos.dwBuildNumber = Os.Version.Build;
            Infos.dwPlatformId = (int)Os.Platform;
            Infos.szCSDVersion = Os.ServicePack;
            return Infos;
        }
    }
}
