// Stand-in for the C runtime that the native build linked: malloc and free (memory below 2 GB, so
// that pointers fit the 4-byte fields), memmove, fwrite and fclose on a FILE, operator delete, and
// the report of a bad argument. Memory comes from libc's mmap, memmove is libc's own.
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// A C FILE. Here a FILE* is a GCHandle (GCHandle.ToIntPtr) of the Stream that it writes to.
/// </summary>
internal struct _iobuf { }

internal partial class Module1
{
	[DllImport("libc")]
	private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	[DllImport("libc")]
	private static extern int munmap(IntPtr addr, UIntPtr length);

	[DllImport("libc", EntryPoint = "memmove")]
	private static extern unsafe void* LibcMemmove(void* dst, void* src, UIntPtr bytes);

	/// <summary>
	/// PROT_READ | PROT_WRITE and MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, which maps below 2 GB.
	/// The mapping's size is kept in the 8 bytes before the block, which stays 8-byte aligned.
	/// </summary>
	internal static unsafe void* malloc(uint size)
	{
		IntPtr memory = Module1.mmap(IntPtr.Zero, (UIntPtr)(size + 8UL), 3, 0x62, -1, IntPtr.Zero);
		if (memory == new IntPtr(-1))
		{
			return null;
		}
		*(ulong*)memory = size + 8UL;
		return (byte*)memory + 8;
	}

	internal static unsafe void free(void* ptr)
	{
		if (ptr != null)
		{
			byte* memory = (byte*)ptr - 8;
			Module1.munmap((IntPtr)memory, (UIntPtr)(*(ulong*)memory));
		}
	}

	internal static unsafe void delete(void* pointer)
	{
		Module1.free(pointer);
	}

	internal static unsafe void* memmove(void* dst, void* src, uint bytes)
	{
		return Module1.LibcMemmove(dst, src, (UIntPtr)bytes);
	}

	internal static unsafe uint fwrite(void* buffer, uint size, uint count, _iobuf* file)
	{
		byte[] bytes = new byte[size * count];
		Marshal.Copy((IntPtr)buffer, bytes, 0, bytes.Length);
		((Stream)GCHandle.FromIntPtr((IntPtr)file).Target).Write(bytes, 0, bytes.Length);
		return count;
	}

	internal static unsafe int fclose(_iobuf* file)
	{
		GCHandle handle = GCHandle.FromIntPtr((IntPtr)file);
		((Stream)handle.Target).Close();
		handle.Free();
		return 0;
	}

	internal static void _invalid_parameter_noinfo()
	{
		throw new ArgumentOutOfRangeException();
	}
}
