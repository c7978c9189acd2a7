/*
 * Tells which operating system the launcher runs on and its architecture.
 */
using System;
using System.Runtime.InteropServices;

namespace Gml.Launcher.Core.Services;

public enum OsType
{
    Undefined = 0,
    Linux = 1,
    OsX = 2,
    Windows = 3
}

public interface ISystemService
{
    OsType GetOsType();
    string GetOsArchitecture();
}

public class SystemService : ISystemService
{
    public OsType GetOsType()
    {
        if (OperatingSystem.IsWindows()) return OsType.Windows;
        if (OperatingSystem.IsLinux()) return OsType.Linux;
        return OperatingSystem.IsMacOS() ? OsType.OsX : OsType.Undefined;
    }

    public string GetOsArchitecture()
    {
        // Arm64 gives "arm64". Every other architecture is reduced by OS bitness, so x64 gives
        // "64".
        return RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "arm64" : Environment.Is64BitOperatingSystem ? "64" : "32";
    }
}
