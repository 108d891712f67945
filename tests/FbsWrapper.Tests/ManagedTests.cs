/*
 * Exercises the managed side: browser commands queued while no view is ready, a failing command
 * that is logged while later ones still run, a wrapped CefRequest released only once, and
 * SystemIcon's private extension helper, reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace FbsWrapper.Tests
{
    public class View
    {
        public readonly List<string> Calls = new List<string>();

        public void Show(string name)
        {
            lock (Calls)
            {
                Calls.Add(name);
            }
        }

        public void Fail()
        {
            throw new InvalidOperationException("view is broken");
        }
    }

    public unsafe class ManagedTests
    {
        private static readonly MethodInfo Show = typeof(View).GetMethod("Show");

        /// <summary>
        /// Polls up to 500 times every 10 ms, about 5 seconds, and returns silently either way, so
        /// the assertions that follow report a shortfall.
        /// </summary>
        private static void WaitForCalls(View view, int count)
        {
            for (int i = 0; i < 500 && view.Calls.Count < count; i++)
            {
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void RunsQueuedCommandsOnceViewIsReady()
        {
            View view = new View();
            // FunctionLibrary is static, so it is reset before queuing to drop state left by
            // earlier code.
            FBS.FunctionLibrary.Initialized = false;
            FBS.FunctionLibrary.FbsMainView = null;
            new CsBrowserCommand(Show, "first");
            new CsBrowserCommand(Show, "second");
            // With the view set but Initialized still false, nothing must run: both fields are
            // needed, and the queued commands keep their order.
            Thread.Sleep(100);
            FBS.FunctionLibrary.FbsMainView = view;
            Thread.Sleep(100);
            Assert.Empty(view.Calls);
            FBS.FunctionLibrary.Initialized = true;
            WaitForCalls(view, 2);
            Assert.Equal(new[] { "first", "second" }, view.Calls);

            StringWriter error = new StringWriter();
            TextWriter standardError = Console.Error;
            // Logger writes to Console.Error, so redirecting it captures the failure report.
            Console.SetError(error);
            try
            {
                // The exception thrown by Fail is logged with the CsBrowserCommand::InvokeAsync
                // label, the method name and the message, and the command after it still runs.
                new CsBrowserCommand(typeof(View).GetMethod("Fail"));
                new CsBrowserCommand(Show, "third");
                WaitForCalls(view, 3);
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Equal("third", view.Calls[2]);
            Assert.Contains("CsBrowserCommand::InvokeAsync", error.ToString());
            Assert.Contains("Fail", error.ToString());
            Assert.Contains("view is broken", error.ToString());
        }

        [Fact]
        public void ReleasesWrappedRequestOnce()
        {
            CefRequest* request = (CefRequest*)Native.Zeroed(8);
            *(int*)((byte*)request + 4) = 2;
            // The count at offset 4 starts at 2; the holder clears its pointer after the first
            // release, so the second Dispose leaves the count at 1.
            CefRequestWrapper wrapper = new CefRequestWrapper(new CefRequestHolder(request));
            wrapper.Dispose();
            Assert.Equal(1, *(int*)((byte*)request + 4));
            wrapper.Dispose();
            Assert.Equal(1, *(int*)((byte*)request + 4));
        }

        [Fact]
        public void NamesFileExtension()
        {
            MethodInfo getExtension = typeof(SystemIcon).GetMethod("GetExtension", BindingFlags.NonPublic | BindingFlags.Instance);
            SystemIcon icon = new SystemIcon();
            // The flag chooses whether the dot is kept; with no extension the result is "" with
            // the flag and the literal "unkown_type" without it.
            Assert.Equal(".txt", getExtension.Invoke(icon, new object[] { "a.txt", true }));
            Assert.Equal("txt", getExtension.Invoke(icon, new object[] { "a.txt", false }));
            Assert.Equal("", getExtension.Invoke(icon, new object[] { "a", true }));
            Assert.Equal("unkown_type", getExtension.Invoke(icon, new object[] { "a", false }));
        }
    }
}
