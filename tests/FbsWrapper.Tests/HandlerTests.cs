/*
 * Exercises the native handler helpers on hand-laid memory: reference counts and destruction at
 * fixed offsets, cross-thread locking, flushing a download's pending buffers into its file, and
 * the vector helpers. The helper methods Buffer, Vector and Download build objects by writing
 * pointers at the offsets Module1 reads, so they must change together with those offsets.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using std;
using Xunit;

namespace FbsWrapper.Tests
{
    public unsafe class HandlerTests
    {
        [Fact]
        public void CountsReferencesAndDestroysRequestHandler()
        {
            byte* request = Native.Zeroed(52);
            CFbsRequestHandler* requestInterface = (CFbsRequestHandler*)(request + 48);
            // AddRef and Release return the updated count, stored at offset 12 of the 52-byte
            // object: 1, 2, then back to 1.
            Assert.Equal(1, Module1.AddRefRequestHandler(requestInterface));
            Assert.Equal(2, Module1.AddRefRequestHandler(requestInterface));
            Assert.Equal(1, Module1.ReleaseRequestHandler(requestInterface));
            Assert.Equal(1, *(int*)(request + 12));

            byte* adapter = Native.Zeroed(52);
            Assert.Equal(1, Module1.AddRefStreamAdapter((StreamAdapter*)(adapter + 48)));
            // A release to 0 does not stop a later AddRef from counting again from 0 to 1.
            Assert.Equal(0, Module1.ReleaseStreamAdapter((StreamAdapter*)(adapter + 48)));
            Assert.Equal(1, Module1.AddRefStreamAdapter((StreamAdapter*)(adapter + 48)));
            Assert.Equal(1, *(int*)(adapter + 40));

            byte* download = Native.Zeroed(88);
            Assert.Equal(1, Module1.AddRefDownloadHandler((CDownloadHandler*)(download + 84)));
            Assert.Equal(0, Module1.ReleaseDownloadHandler((CDownloadHandler*)(download + 84)));
            // The test expects a second release to return -1, with the stored count at offset 48
            // following it.
            Assert.Equal(-1, Module1.ReleaseDownloadHandler((CDownloadHandler*)(download + 84)));
            Assert.Equal(-1, *(int*)(download + 48));

            // Returns the object's start, 48 bytes before the interface pointer it was given.
            Assert.True(Module1.DestroyRequestHandler(requestInterface, 1) == request);
        }

        /// <summary>
        /// The calling thread locks first, so the second thread must still be blocked after 200 ms
        /// with entered still false; once the caller unlocks, that thread must get through within 5
        /// seconds.
        /// </summary>
        private static void AssertOtherThreadWaits(Action enter, Action exit)
        {
            bool entered = false;
            enter();
            Thread other = new Thread(() => { enter(); entered = true; exit(); });
            other.Start();
            Assert.False(other.Join(200));
            Assert.False(entered);
            exit();
            Assert.True(other.Join(5000));
            Assert.True(entered);
        }

        [Fact]
        public void LocksHandlers()
        {
            CFbsRequestHandler* request = (CFbsRequestHandler*)Native.Zeroed(52);
            AssertOtherThreadWaits(() => Module1.LockRequestHandler(request), () => Module1.UnlockRequestHandler(request));

            CDownloadHandler* download = (CDownloadHandler*)Native.Zeroed(88);
            // The AutoLock and the explicit lock are taken on the same download handler, so the
            // owner's second lock must not block.
            CDownloadHandler.AutoLock* autoLock = (CDownloadHandler.AutoLock*)Native.Zeroed(4);
            // The lock is recursive: its owner locks again without waiting.
            AssertOtherThreadWaits(() => { Module1.InitAutoLock(autoLock, download); Module1.LockDownloadHandler(download); },
                () => { Module1.UnlockDownloadHandler(download); Module1.ExitAutoLock(autoLock); });
        }

        /// <summary>
        /// Writes first, used end and storage end at offsets 12, 16 and 20, with no spare capacity;
        /// for "ab" the last two pointers are both first + 2, and the extra zero byte lies outside
        /// the counted range.
        /// </summary>
        private static CharVector* Buffer(string text)
        {
            CharVector* buffer = (CharVector*)Native.Zeroed(24);
            byte* bytes = Native.Zeroed((uint)text.Length + 1);
            for (int i = 0; i < text.Length; i++)
            {
                bytes[i] = (byte)text[i];
            }
            *(int*)((byte*)buffer + 12) = (int)bytes;
            *(int*)((byte*)buffer + 16) = (int)(bytes + text.Length);
            *(int*)((byte*)buffer + 20) = (int)(bytes + text.Length);
            return buffer;
        }

        /// <summary>
        /// Each element is written at the last pointer at offset 16, which then moves 4 bytes, so
        /// the capacity must cover every element.
        /// </summary>
        private static BufferPtrVector* Vector(uint capacity, params int[] elements)
        {
            BufferPtrVector* vector = (BufferPtrVector*)Native.Zeroed(24);
            Module1.ReserveVector(vector, capacity);
            foreach (int element in elements)
            {
                *(int*)(*(int*)((byte*)vector + 16)) = element;
                *(int*)((byte*)vector + 16) += 4;
            }
            return vector;
        }

        private static int[] Elements(BufferPtrVector* vector)
        {
            int[] elements = new int[Module1.GetVectorCount(vector)];
            Marshal.Copy((IntPtr)(*(int*)((byte*)vector + 12)), elements, 0, elements.Length);
            return elements;
        }

        /// <summary>
        /// Copies a raw 24-byte vector of three buffers, "ab", "" and "cd", into offset 24, and
        /// puts the file's GCHandle value at offset 20.
        /// </summary>
        private static CDownloadHandler* Download(MemoryStream file)
        {
            byte* handler = Native.Zeroed(88);
            *(int*)(handler + 20) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(file));
            BufferPtrVector* pending = Vector(3, (int)Buffer("ab"), (int)Buffer(""), (int)Buffer("cd"));
            Module1.memmove(handler + 24, pending, 24);
            return (CDownloadHandler*)handler;
        }

        [Fact]
        public void FinishesDownloadIntoItsFile()
        {
            MemoryStream file = new MemoryStream();
            CDownloadHandler* handler = Download(file);
            // Writes the buffers in order, so the empty one adds nothing and the file receives
            // "abcd"; it then closes the stream, clears the handle and empties the vector, and the
            // second call must not throw on that cleared state.
            Module1.CloseDownloadFile(handler);
            Assert.Equal("abcd", System.Text.Encoding.ASCII.GetString(file.ToArray()));
            Assert.False(file.CanWrite);
            Assert.Equal(0, *(int*)((byte*)handler + 20));
            Assert.Equal(0U, Module1.GetVectorCount((BufferPtrVector*)((byte*)handler + 24)));
            Module1.CloseDownloadFile(handler);
        }

        [Fact]
        public void DestroysDownloadHandlerWithoutWriting()
        {
            MemoryStream file = new MemoryStream();
            CDownloadHandler* handler = Download(file);
            // Closes the file without writing the pending buffers and leaves the vector's storage
            // pointer at 0.
            Module1.DestroyDownloadHandler(handler);
            Assert.Empty(file.ToArray());
            Assert.False(file.CanWrite);
            Assert.Equal(0, *(int*)((byte*)handler + 20));
            Assert.Equal(0, *(int*)((byte*)handler + 24 + 12));
        }

        [Fact]
        public void AssignsVectorInEachBranch()
        {
            BufferPtrVector* empty = Vector(0);
            BufferPtrVector* two = Vector(2, 7, 8);
            BufferPtrVector* three = Vector(3, 4, 5, 6);

            BufferPtrVector* target = Vector(4, 1, 2, 3);
            int storage = *(int*)((byte*)target + 12);
            // The target has capacity 4 and holds 1, 2, 3; sources of 2 and 3 elements fit, and
            // assigning the target to itself keeps 4, 5, 6.
            Module1.AssignVector(target, two);
            Assert.Equal(new[] { 7, 8 }, Elements(target));
            Module1.AssignVector(target, three);
            Assert.Equal(new[] { 4, 5, 6 }, Elements(target));
            Module1.AssignVector(target, target);
            Assert.Equal(new[] { 4, 5, 6 }, Elements(target));
            Module1.AssignVector(target, empty);
            Assert.Empty(Elements(target));
            // The storage pointer and capacity 4 are unchanged after every assignment, because
            // each source fitted.
            Assert.Equal(storage, *(int*)((byte*)target + 12));
            Assert.Equal(4U, Module1.GetVectorCapacity(target));

            target = Vector(1, 9);
            // A 3-element source exceeds capacity 1, so new storage of exactly 3 is taken.
            Module1.AssignVector(target, three);
            Assert.Equal(new[] { 4, 5, 6 }, Elements(target));
            Assert.Equal(3U, Module1.GetVectorCapacity(target));

            int value = 5;
            CharVector** first = (CharVector**)(*(int*)((byte*)target + 12));
            // Writes the value into 2 elements from first and returns the position 8 bytes past
            // first: 4, 5, 6 becomes 5, 5, 6.
            Assert.True(Module1.InsertVectorRange(target, first, 2, (CharVector**)&value) == (byte*)first + 8);
            Assert.Equal(new[] { 5, 5, 6 }, Elements(target));
            Module1.ClearVector(target);
            // Clearing frees the storage: capacity 0 and the last pointer at offset 16 set to 0.
            Assert.Equal(0U, Module1.GetVectorCapacity(target));
            Assert.Equal(0, *(int*)((byte*)target + 16));

            Assert.Throws<InvalidOperationException>(() => Module1.ReserveVector(target, Module1.GetMaxSize(target) + 1));
            // Index 2 equals the size of "ab", so it is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => Module1.GetBufferAt(Buffer("ab"), 2));
        }
    }
}
