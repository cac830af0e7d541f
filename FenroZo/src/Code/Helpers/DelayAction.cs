/*
 * Runs an action after a delay in milliseconds on a new foreground thread for each call, so the
 * action runs off the caller's thread and the process waits for it to finish.
 */
using System;
using System.Threading;

using FenroZo.Code.Handlers;
using FenroZo.Code.DataTypes;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;

namespace FenroZo.Code.Helpers
{
    public static class DelayAction
    {
        public static void Add(System.Action action, int delay)
        {
            new Thread(() =>
            {
                Thread.Sleep(delay);
                action();
            }).Start();
        }
    }
};
