/*
 * Holds the one DOORS client process started from here in a static field. StartDoors, ExitDoors
 * and IsRunning all act on that process only, not on DOORS instances started elsewhere. Starting
 * is skipped while it still runs. Exiting kills and waits for it, then disposes and forgets it, so
 * a later StartDoors launches a new process.
 */
using System.Diagnostics;

namespace GARVELIO.MelveRel.Doors.Base;

/// <summary>
/// 管理交互式运行的DOORS客户端进程（由DoorsOperator.Open启动，Close结束）
/// </summary>
public static class DoorsManagement
{
    private static Process _doorsProcess;

    /// <summary>
    /// 启动DOORS客户端；projectPath为空时只登录不打开项目。已在运行时不再重复启动
    /// </summary>
    public static void StartDoors(string doorsPath, string userName, string password, string projectPath, IntPtr windowHandle)
    {
        if (IsRunning())
        {
            return;
        }

        var startInfo = new ProcessStartInfo
        {
            FileName = doorsPath,
            UseShellExecute = false
        };
        // ArgumentList passes each value as its own argument, so spaces in the user name or
        // password need no quoting. A null value becomes an empty argument.
        startInfo.ArgumentList.Add("-user");
        startInfo.ArgumentList.Add(userName ?? string.Empty);
        startInfo.ArgumentList.Add("-password");
        startInfo.ArgumentList.Add(password ?? string.Empty);
        if (!string.IsNullOrEmpty(projectPath))
        {
            startInfo.ArgumentList.Add("-project");
            startInfo.ArgumentList.Add(projectPath);
        }

        _doorsProcess = Process.Start(startInfo);
    }

    /// <summary>
    /// 结束DOORS进程
    /// </summary>
    public static void ExitDoors()
    {
        if (IsRunning())
        {
            _doorsProcess.Kill();
            _doorsProcess.WaitForExit();
        }
        // Dispose and reset happen even when the process had already exited on its own.
        _doorsProcess?.Dispose();
        _doorsProcess = null;
    }

    public static bool IsRunning()
    {
        return _doorsProcess != null && !_doorsProcess.HasExited;
    }
}
