/*
 * Looks up processes by name within the current user session, leaving out the calling process
 * itself, and lists the visible, titled top-level windows that belong to a given process id.
 * GetTeamsClientWindows builds on GetOpenWindowsFromProcessId: it keeps the windows whose title
 * contains "teams" in any letter case and wraps their handles in HwndObject instances. The two
 * process lookups log any exception instead of throwing it. They then return 0 or whatever list
 * they had built up to that point.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsaren.Jalvatra.Generic;
using WindowScrape.Types;

#endregion

namespace Solsaren.Jalvatra.Snapper.Service.ClientIntegration;

internal static class ClientIntegrationHelper
{
    private static readonly Logger _log = new("ClientIntegrationHelper");

    /// <summary>
    /// Returns the id of the first match, or 0 when no process matches, when the only match is the
    /// caller itself, or when the lookup throws. Callers must therefore treat 0 as "not found".
    /// </summary>
    internal static uint GetProcessIdByName(string processName)
    {
        try
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();

            if (currentProcess != null)
            {
                // Matching the SessionId skips same-named processes that belong to other logged-on
                // sessions. The Id check keeps the caller from finding itself when it shares the
                // searched name.
                var firstOrDefault = System.Diagnostics.Process.GetProcessesByName(processName)
                    .FirstOrDefault(proc => proc.SessionId == currentProcess.SessionId && proc.Id != currentProcess.Id);
                    
                if (firstOrDefault != null)
                {
                    return (uint)firstOrDefault.Id;
                }
            }
        }
        catch (Exception e)
        {
            _log.Error($"GetProcessIdByName {processName}::{e}");
        }

        return 0;
    }

    /// <summary>
    /// Applies the same session and self filters as GetProcessIdByName but collects every match. If
    /// an exception occurs partway through, the list returned holds the ids added before the
    /// failure.
    /// </summary>
    internal static List<uint> GetProcessesIdByName(string processName)
    {
        List<uint> processesId = new();

        try
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();

            if (currentProcess != null)
            {
                var processes = System.Diagnostics.Process.GetProcessesByName(processName)
                    .Where(proc => proc.SessionId == currentProcess.SessionId && proc.Id != currentProcess.Id);

                if (processes != null && processes.Any())
                {
                    foreach (var process in processes)
                    {
                        processesId.Add((uint)process.Id);
                    }
                }
            }
        }
        catch (Exception e)
        {
            _log.Error($"GetProcessesIdByName {processName}::{e}");
        }
        
        return processesId;
    }

    /// <summary>
    /// Walks all top-level windows and keeps the handle and title of each one that passes four
    /// filters. The callback always returns true so that enumeration continues past rejected
    /// windows. The result is empty when the process owns no visible window with a non-empty title.
    /// </summary>
    internal static IDictionary<IntPtr, string> GetOpenWindowsFromProcessId(uint processID)
    {
        var hShellWindow = HwndObject.GetShellWindow();

        var processID1 = processID;
        var dictWindows = new Dictionary<IntPtr, string>();

        HwndObject.EnumWindows(delegate(IntPtr hWnd, int lParam)
        {
            if (hWnd == hShellWindow)
            {
                return true;
            }

            if (!HwndObject.IsWindowVisible(hWnd))
            {
                return true;
            }

            var length = HwndObject.GetHwndTitleLength(hWnd);
            if (length == 0)
            {
                return true;
            }

            // The owning process id is compared against a local copy of the parameter that the
            // delegate captures.
            HwndObject.GetWindowThreadProcessId(hWnd, out var pId);
            if (pId != processID1)
            {
                return true;
            }
                
            // The length + 1 passed to GetWindowText leaves room for the terminating null
            // character. Without it, the last character of the title would be cut off.
            var stringBuilder = new StringBuilder(length);
            HwndObject.GetWindowText(hWnd, stringBuilder, length + 1);

            dictWindows.Add(hWnd, stringBuilder.ToString());

            return true;

        }, 0);

        return dictWindows;
    }

    /// <summary>
    /// Example: the titles "Chat | TEAMS" and "Settings" yield only the first window. With several
    /// matches, each one is kept only if its owning thread's process id equals windowsProcessId. A
    /// single match is added without that check.
    /// </summary>
    internal static List<HwndObject> GetTeamsClientWindows(uint windowsProcessId)
    {
        var teamsClientWindows = new List<HwndObject>();
        
        var openWindows = GetOpenWindowsFromProcessId(windowsProcessId);
        
        if (openWindows.Any())
        {
            var windows = openWindows.Where(w => w.Value.ToLower().Contains("teams")).ToList();

            if (windows.Any())
            {
                if (windows.Count() > 1)
                {
                    windows.ToList().ForEach(item =>
                    {
                        var parent = ClientIntegrationExternal.GetParent(item.Key);
                        ClientIntegrationExternal.GetWindowThreadProcessId(item.Key, out var parentWindowProcessId);

                        if (parentWindowProcessId == windowsProcessId)
                        {
                            var teamsMainWindow = new HwndObject(item.Key);

                            teamsClientWindows.Add(teamsMainWindow);
                        }
                    });
                }
                else if (windows.Count() == 1)
                {
                    var window = windows.FirstOrDefault();
                    
                    // Guards against the default pair, whose handle is zero, before wrapping the
                    // handle.
                    if (!window.Equals(default(KeyValuePair<IntPtr, string>)))
                    {
                        teamsClientWindows.Add(new HwndObject(window.Key));
                    }
                }
            }
        }

        return teamsClientWindows;
    }
}
