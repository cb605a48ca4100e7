using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Licensing
{
	internal class NativeInterop
	{
		[StructLayout(LayoutKind.Sequential)]
		internal class ProcessBasicInformation
		{
			internal IntPtr ExitStatus;

			internal IntPtr PebBaseAddress;

			internal IntPtr AffinityMask;

			internal IntPtr BasePriority;

			internal IntPtr UniqueProcessId;

			internal IntPtr InheritedFromUniqueProcessId;

			public ProcessBasicInformation()
			{
			}
		}

		/// <summary>
		/// PROCESS_QUERY_INFORMATION. This is the access right CheckRemoteDebuggerPresent needs on
		/// the process handle.
		/// </summary>
		internal const uint ProcessQueryInformation = 1024u;

		internal const uint ProcessVmRead = 64u;

		internal const int NoFlags = 0;

		private static bool foundDebuggerWindow;

		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr LoadLibrary(string fileName);

		[DllImport("kernel32.dll", EntryPoint = "SetLastError", ExactSpelling = true)]
		internal static extern void SetLastError(uint errorCode);

		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true)]
		internal static extern int CloseHandle(IntPtr handle);

		[DllImport("kernel32.dll", EntryPoint = "OpenProcess", ExactSpelling = true)]
		internal static extern IntPtr OpenProcess(uint desiredAccess, int inheritHandle, uint processId);

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
		internal static extern uint GetCurrentProcessId();

		/// <summary>
		/// Each GetProcAddress overload has the marshaller turn the returned function pointer into
		/// the given delegate type. The delegate is null when the export is absent.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern QueryInformationHandler GetProcAddressQueryInformation(IntPtr module, string procName);

		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern QueryDebugPortHandler GetProcAddressQueryDebugPort(IntPtr module, string procName);

		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern IsDebuggerPresentHandler GetProcAddressIsDebuggerPresent(IntPtr module, string procName);

		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern OutputDebugStringHandler GetProcAddressOutputDebugString(IntPtr module, string procName);

		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern EnumWindowsHandler GetProcAddressEnumWindows(IntPtr module, string procName);

		[DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
		internal static extern int GetClassName(IntPtr windowHandle, StringBuilder className, int maxCount);

		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern CheckRemoteDebuggerHandler GetProcAddressCheckRemoteDebugger(IntPtr module, string procName);

		public NativeInterop()
		{
		}

		/// <summary>
		/// EnumWindows callback. Returning 0 stops the enumeration and returning 1 continues to the
		/// next window.
		/// </summary>
		private static int EnumWindowsCallback(IntPtr windowHandle, IntPtr parameter)
		{
			string[] names = null;
			string className = null;
			string candidate = null;
			int result = 0;
			string[] list = null;
			int index = 0;
			try
			{
				list = new string[2];
				list[0] = "devenv";
				names = list;
				className = GetWindowClassName(windowHandle);
				list = names;
				for (index = 1; index < list.Length; index += 1)
				{
					candidate = list[index];
					if (string.Compare(className, candidate, ignoreCase: true) == 0)
					{
						foundDebuggerWindow = false;
						result = 0;
						return result;
					}
				}
				return 1;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, windowHandle, parameter, names, className, candidate, result, list, index);
				throw;
			}
		}

		/// <summary>
		/// Class names longer than the 256-character buffer are cut off.
		/// </summary>
		internal static string GetWindowClassName(IntPtr windowHandle)
		{
			StringBuilder builder = null;
			try
			{
				builder = new StringBuilder(256);
				GetClassName(windowHandle, builder, builder.Capacity);
				return builder.ToString();
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, windowHandle, builder);
				throw;
			}
		}

		/// <summary>
		/// Checks run from cheapest to costliest: the managed flag, then native IsDebuggerPresent,
		/// then the remote check on this process, then a window scan. The first positive result
		/// returns true.
		/// </summary>
		internal static bool IsDebuggerAttached()
		{
			IntPtr kernel = IntPtr.Zero;
			IsDebuggerPresentHandler isDebuggerPresent = null;
			uint processId = 0u;
			IntPtr process = IntPtr.Zero;
			CheckRemoteDebuggerHandler checkRemoteDebugger = null;
			int remoteDebuggerPresent = 0;
			bool closeHandleFailed = false;
			IntPtr user = IntPtr.Zero;
			EnumWindowsHandler enumWindows = null;
			bool attached = false;
			try
			{
				try
				{
					if (Debugger.IsAttached)
					{
						attached = true;
						return attached;
					}
					kernel = LoadLibrary("kernel32.dll");
					isDebuggerPresent = GetProcAddressIsDebuggerPresent(kernel, "IsDebuggerPresent");
					if (isDebuggerPresent != null)
					{
						if (isDebuggerPresent() != 0)
						{
							attached = true;
							return attached;
						}
					}
					processId = GetCurrentProcessId();
					// Inherit flag 0 means child processes do not receive this handle.
					process = OpenProcess(1024u, 0, processId);
					if (process != IntPtr.Zero)
					{
						try
						{
							checkRemoteDebugger = GetProcAddressCheckRemoteDebugger(kernel, "CheckRemoteDebuggerPresent");
							if (checkRemoteDebugger != null)
							{
								remoteDebuggerPresent = 0;
								// The call returns nonzero on success. The present flag counts
								// only when the call succeeded.
								if (checkRemoteDebugger(process, ref remoteDebuggerPresent) != 0 && remoteDebuggerPresent != 0)
								{
									attached = true;
									return attached;
								}
							}
						}
						finally
						{
							// Closes the handle on every path, including the early return above.
							CloseHandle(process);
						}
					}
					closeHandleFailed = false;
					try
					{
						CloseHandle(new IntPtr(-1));
					}
					catch
					{
						closeHandleFailed = false;
					}
					if (closeHandleFailed)
					{
						attached = true;
						return attached;
					}
					try
					{
						user = LoadLibrary("user32.dll");
						enumWindows = GetProcAddressEnumWindows(user, "EnumWindows");
						if (enumWindows != null)
						{
							// Reset before each enumeration so a result from an earlier run is not
							// reused.
							foundDebuggerWindow = false;
							enumWindows(new EnumWindowsProc(EnumWindowsCallback), IntPtr.Zero);
							if (foundDebuggerWindow)
							{
								attached = true;
								return attached;
							}
						}
					}
					catch
					{
					}
				}
				catch
				{
				}
				return false;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, kernel, isDebuggerPresent, processId, process, checkRemoteDebugger, remoteDebuggerPresent, closeHandleFailed, user, enumWindows, attached);
				throw;
			}
		}

		/// <summary>
		/// Delegate signatures for the native functions bound through GetProcAddress. Parameter
		/// order and types must match the native exports.
		/// </summary>
		internal delegate int QueryInformationHandler(IntPtr ProcessHandle, int ProcessInformationClass, ProcessBasicInformation ProcessInformation, uint ProcessInformationLength, out uint ReturnLength);

		internal delegate int QueryDebugPortHandler(IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength, out uint ReturnLength);

		internal delegate int IsDebuggerPresentHandler();

		internal delegate void OutputDebugStringHandler([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

		internal delegate int CheckRemoteDebuggerHandler(IntPtr hProcess, ref int pbDebuggerPresent);

		internal delegate int EnumWindowsHandler(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		internal delegate int EnumWindowsProc(IntPtr wnd, IntPtr lParam);
	}
}
