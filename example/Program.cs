/*
 * Queues three browser commands before any view exists, then creates a MainView, stores it in
 * FBS.FunctionLibrary.FbsMainView and only after that sets Initialized, and waits until all three
 * have run. Each command is built from a MethodInfo of MainView plus its arguments, and Main does
 * not keep it; each MainView method prints and increments Ran, which is the counter the wait loop
 * reads.
 */
using System;
using System.Threading;
using FbsWrapper;

namespace Example
{
    // A small main view: browser commands queued before it is ready run on it once it is.
    public class MainView
    {
        public int Ran;

        public void Navigate(string url)
        {
            Console.WriteLine("Navigate " + url);
            Ran++;
        }

        public void Zoom(int percent)
        {
            Console.WriteLine("Zoom " + percent + "%");
            Ran++;
        }

        public void Reload()
        {
            Console.WriteLine("Reload");
            Ran++;
        }
    }

    internal static class Program
    {
        private static void Main()
        {
            new CsBrowserCommand(typeof(MainView).GetMethod("Navigate"), "http://localhost/");
            new CsBrowserCommand(typeof(MainView).GetMethod("Zoom"), 150);
            new CsBrowserCommand(typeof(MainView).GetMethod("Reload"));
            Console.WriteLine("3 commands queued; the view is not ready yet.");

            MainView view = new MainView();
            FBS.FunctionLibrary.FbsMainView = view;
            FBS.FunctionLibrary.Initialized = true;
            // Polls every 10 ms with no timeout, so a command that never runs keeps the program
            // waiting.
            while (view.Ran < 3)
            {
                Thread.Sleep(10);
            }
        }
    }
}
