/*
 * Sends a DXL script string to a DOORS client through its COM automation object. The object is
 * found at runtime by ProgID and called late-bound through reflection, so no interop assembly is
 * needed. Each call asks COM for an instance anew, and any failure to create or invoke it comes
 * back as false.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace GARVELIO.MelveRel.Doors.Base;

/// <summary>
/// 向正在运行的DOORS客户端发送DXL脚本（通过DOORS的自动化接口 DOORS.Application 的 runStr）
/// </summary>
public static class DoorsConnection
{
    /// <summary>
    /// 发送成功返回true；没有正在运行的DOORS客户端（或本平台没有其自动化接口）时返回false
    /// </summary>
    public static bool SendCommand(string dxlCommand)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return false;
        }

        var doorsType = Type.GetTypeFromProgID("DOORS.Application");
        if (doorsType == null)
        {
            return false;
        }

        try
        {
            var doors = Activator.CreateInstance(doorsType);
            doorsType.InvokeMember("runStr", BindingFlags.InvokeMethod, null, doors, new object[] { dxlCommand });
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
