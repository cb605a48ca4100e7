// Helpers AssemblyDescriptor calls: byte arrays, the named count of running copies, timers, the
// debugger and process checks, and the objects its Info, Session and links hold.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace App
{
    internal static class ArrayHelper
    {
        internal static bool IsNullOrEmpty(byte[] bytes)
        {
            return bytes == null || bytes.Length == 0;
        }

        internal static byte[] Clone(byte[] bytes)
        {
            return bytes == null ? null : (byte[])bytes.Clone();
        }
    }

    /// <summary>A named semaphore shared by every copy of the program that uses the same name.</summary>
    internal class NamedMutex : IDisposable
    {
        private readonly Semaphore semaphore;

        internal NamedMutex(int initialCount, int maximumCount, string name)
        {
            semaphore = new Semaphore(initialCount, maximumCount, name);
        }

        internal bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            return semaphore.WaitOne(millisecondsTimeout, exitContext);
        }

        internal void Release()
        {
            semaphore.Release();
        }

        public void Dispose()
        {
            semaphore.Close();
        }
    }

    /// <summary>Calls handler after dueTime milliseconds, then every period milliseconds (once when period is 0).</summary>
    internal class ScheduledTimer : IDisposable
    {
        private readonly System.Threading.Timer timer;

        internal ScheduledTimer(uint dueTime, uint period, EventHandler handler)
        {
            timer = new System.Threading.Timer(state => handler(this, EventArgs.Empty), null, dueTime, period);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    internal static class NativeDebugCheck
    {
        internal static bool IsUnderDebugger()
        {
            return Debugger.IsAttached;
        }
    }

    internal static class ProcessInfo
    {
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr process, int infoClass, out int info, int length, out int returnLength);

        /// <summary>Reads one 32-bit value of the current process's information class.</summary>
        internal static int GetFlags(int infoClass)
        {
            int value, length;
            int status = NtQueryInformationProcess(Process.GetCurrentProcess().Handle, infoClass, out value, sizeof(int), out length);
            if (status != 0)
            {
                throw new InvalidOperationException("Process query " + infoClass + " failed: " + status);
            }
            return value;
        }
    }

    /// <summary>The version of the descriptor's assembly, and the days since its file was written.</summary>
    internal class VersionInfo
    {
        private readonly AssemblyDescriptor owner;
        private Version version;
        internal bool IsChanged;
        internal int Major;
        internal int Minor;
        internal int Build;
        internal int ElapsedDays;

        internal VersionInfo(AssemblyDescriptor owner)
        {
            this.owner = owner;
        }

        /// <summary>Reads the version again; IsChanged tells whether it differs from the previous read.</summary>
        internal void Refresh()
        {
            Assembly assembly = owner.LoadedAssembly ?? Assembly.GetEntryAssembly();
            Version current = assembly.GetName().Version;
            IsChanged = version != null && version != current;
            version = current;
            Major = current.Major;
            Minor = current.Minor;
            Build = current.Build;
            ElapsedDays = (int)(DateTime.Now - File.GetLastWriteTime(assembly.Location)).TotalDays;
        }
    }

    /// <summary>The time of the last launch whose checks all ran.</summary>
    internal class SessionLog
    {
        internal DateTime LastRefresh;

        internal void Refresh()
        {
            LastRefresh = DateTime.Now;
        }
    }

    /// <summary>A descriptor linked before or after another one.</summary>
    internal class DescriptorLink
    {
        internal AssemblyDescriptor Parent;
    }
}
