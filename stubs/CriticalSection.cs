// Stand-in for Windows' critical section behind CefCriticalSection: a recursive lock per address.
// One thread holds it at a time; another that locks it waits until the owner unlocks.
using System;
using System.Collections.Generic;
using System.Threading;

internal partial class Module1
{
	private static readonly Dictionary<IntPtr, object> criticalSections = new Dictionary<IntPtr, object>();

	private static unsafe object GetCriticalSection(CefCriticalSection* section)
	{
		lock (criticalSections)
		{
			object monitor;
			if (!criticalSections.TryGetValue((IntPtr)section, out monitor))
			{
				monitor = new object();
				criticalSections.Add((IntPtr)section, monitor);
			}
			return monitor;
		}
	}

	internal static unsafe void LockCriticalSection(CefCriticalSection* section)
	{
		Monitor.Enter(Module1.GetCriticalSection(section));
	}

	internal static unsafe void UnlockCriticalSection(CefCriticalSection* section)
	{
		Monitor.Exit(Module1.GetCriticalSection(section));
	}
}
