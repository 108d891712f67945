/*
 * Queues reflective method calls and runs them one at a time on a single background thread, each
 * against FBS.FunctionLibrary.FbsMainView. Constructing a command adds it to a static queue under
 * a lock and, the first time, starts the worker thread. The worker dequeues nothing until
 * FBS.FunctionLibrary.Initialized is true, then drains the queue in arrival order. Failed calls
 * are logged and the worker moves on.
 */
using Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;

namespace FbsWrapper
{
    internal partial class CsBrowserCommand
    {
        /// <summary>
        /// Shared by every command; the constructor locks on it when adding.
        /// </summary>
        protected static Queue<CsBrowserCommand> InvokationList = new Queue<CsBrowserCommand>();
        /// <summary>
        /// Created by the first constructor call only; background, so it does not keep the process
        /// alive.
        /// </summary>
        protected static Thread thread = null;
        protected MethodInfo methodInfo = null;
        protected List<object> parameters = null;
        internal CsBrowserCommand(MethodInfo methodInfo, params object[] parameters)
        {
            this.methodInfo = methodInfo;
            this.parameters = new List<object>(parameters);
            lock (InvokationList)
            {
                InvokationList.Enqueue(this);
                if (thread == null)
                {
                    thread = new Thread(QueueInvoker);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }
        protected static void InvokeAsync(object state)
        {
            CsBrowserCommand proxyObj = null;
            object[] parms = null;
            //使用QueueInvoler进行调用会产生一个问题，如果FbsView没有初始
            //化完成，调用会失败，此处进行强制等待，以解决此问题
            while (FBS.FunctionLibrary.FbsMainView == null)
            {
                // Polls every 10 ms with no timeout, so one wait holds back every queued command
                // behind it.
                System.Threading.Thread.Sleep(10);
            }
            proxyObj = state as CsBrowserCommand;
            try
            {
                // An empty argument list is passed as null, which MethodInfo.Invoke accepts for a
                // parameterless method.
                if (proxyObj.parameters.Count > 0)
                {
                    parms = proxyObj.parameters.ToArray();
                }
                else
                {
                    parms = null;
                }
                proxyObj.methodInfo.Invoke(FBS.FunctionLibrary.FbsMainView, parms);
            }
            catch (Exception exception)
            {
                // The exception is swallowed after logging the method name, so the worker loop
                // keeps running.
                Logger.Logger.GetLogger("CsBrowserCommand::InvokeAsync").Error("接口" + proxyObj.methodInfo.Name + "调用失败，", exception);
            }
        }
        protected static void QueueInvoker()
        {
            System.Threading.Thread.CurrentThread.Name = "QueueInvoker thread";
            while (true)
            {
                // Until initialization, commands only accumulate, keeping their order.
                if (FBS.FunctionLibrary.Initialized)
                {
                    if (CsBrowserCommand.InvokationList.Count > 0)
                    {
                        while (CsBrowserCommand.InvokationList.Count > 0)
                        {
                            InvokeAsync(CsBrowserCommand.InvokationList.Dequeue());
                        }
                    }
                    Thread.Sleep(20);
                }
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
