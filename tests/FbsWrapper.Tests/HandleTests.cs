/*
 * Exercises Module1's handle helpers on zeroed native memory: GCHandle slots that keep a managed
 * object reachable through allocation, setting, cloning, copying and freeing, a slot wrapping a
 * Stream, and a string handle filled from a ListItem of chars and length.
 */
using System.IO;
using System.Runtime.InteropServices;
using CefDependency;
using Xunit;

namespace FbsWrapper.Tests
{
    public unsafe class HandleTests
    {
        [Fact]
        public void KeepsManagedObjectsReachable()
        {
            CefHijack hijack = new CefHijack();
            GCHandleRef* handle = Module1.AllocNullGCHandle((GCHandleRef*)Native.Zeroed(4));
            Assert.Null(Module1.GetGCHandleTarget(handle));
            Module1.SetGCHandleTarget(handle, hijack);
            GCHandleRef* clone = Module1.CloneGCHandle((GCHandleRef*)Native.Zeroed(4), handle);
            // A clone holds its own handle value, not the same one as its source.
            Assert.NotEqual(*(int*)handle, *(int*)clone);
            Module1.FreeGCHandle(handle);
            Assert.Equal(0, *(int*)handle);
            // After the source is freed, the clone still reaches the object, so freeing one handle
            // leaves the other valid.
            Assert.Same(hijack, Module1.PeekGCHandleTarget(clone));
            GCHandleRef* copy = Module1.CopyGCHandleTarget(Module1.AllocNullGCHandle((GCHandleRef*)Native.Zeroed(4)), clone);
            Module1.FreeGCHandle(clone);
            Assert.Same(hijack, Module1.GetGCHandleTarget(copy));
            Module1.FreeGCHandle(copy);

            Stream stream = new MemoryStream();
            StreamHandle* streamHandle = Module1.AllocStreamHandle((StreamHandle*)Native.Zeroed(4), stream);
            // The slot stores the GCHandle.ToIntPtr value as a 4-byte int.
            Assert.Same(stream, GCHandle.FromIntPtr((System.IntPtr)(*(int*)streamHandle)).Target);
            Module1.FreeStreamHandle(streamHandle);
            Assert.Equal(0, *(int*)streamHandle);
        }

        [Fact]
        public void AssignsString()
        {
            NativeStringHandle* target = (NativeStringHandle*)Native.Zeroed(12);
            ListItem* item = (ListItem*)Native.Zeroed(8);
            *(int*)item = (int)Native.Text("abc");
            *(int*)((byte*)item + 4) = 3;
            Assert.True(Module1.AssignString(target, item) == target);
            // Offset 4 of the handle points to a record of a chars pointer and a length, here 3;
            // the byte at offset 8 becomes 1.
            int str = *(int*)((byte*)target + 4);
            Assert.Equal("abc", new string((char*)(*(int*)str)));
            Assert.Equal(3, *(int*)(str + 4));
            Assert.Equal(1, *((byte*)target + 8));

            *(int*)((byte*)item + 4) = 0;
            // With the source length set to 0, the same record is reused and both its chars
            // pointer and length become 0.
            Assert.True(Module1.SetStringFromSource(target, item));
            Assert.Equal(0, *(int*)str);
            Assert.Equal(0, *(int*)(str + 4));
        }
    }
}
