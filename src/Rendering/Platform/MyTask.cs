/*
 * Runs delegates either queued on the default task scheduler or synchronously on the caller's
 * thread. newTaskInNewThread keeps the started Task inside a MyTask so the caller can block on it
 * with waitTask. The beginTaskInNewThread overloads start the work and keep no handle, so their
 * completion and any exceptions are never reported back to the caller. Each queued overload
 * captures its arguments in a closure at call time and passes them unchanged to the delegate.
 * Every entry point first calls classInit, which only sets a one-time flag.
 */
#nullable disable
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rendering.Platform
{
    public class MyTask
    {
        // MEMBERS //////////////////////////////////////////////////
        private System.Threading.Tasks.Task platformTask;


        // CONSTUCTOR ///////////////////////////////////////////////
        public MyTask()
        {
            this.platformTask = null;
        }


        // STATIC ///////////////////////////////////////////////////

        private static bool classIsInitialized = false;

        static void classInit()
        {
            if (classIsInitialized)
                return;
            classIsInitialized = true;
        }

        public static MyTask newTaskInNewThread(Action theTask)
        {
            classInit();
            MyTask task = new MyTask();
            // TaskScheduler.Default runs the work on the thread pool, so it may reuse an existing
            // pool thread rather than get a new one.
            task.platformTask = System.Threading.Tasks.Task.Factory.StartNew(theTask, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            return task;
        }

        public static void beginTaskInNewThread(Action theTask)
        {
            classInit();
            System.Threading.Tasks.Task.Factory.StartNew(theTask, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public static void beginTaskInNewThread(Action<int> theTask, int theParam)
        {
            classInit();
            System.Threading.Tasks.Task.Factory.StartNew( ()=>{ theTask(theParam); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default );
        }

        public static void beginTaskInNewThread(Action<double> theTask, double theParam)
        {
            classInit();
            System.Threading.Tasks.Task.Factory.StartNew( ()=>{ theTask(theParam); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default );
        }

        public static void beginTaskInNewThread(Action<object> theTask, object theParam)
        {
            classInit();
            System.Threading.Tasks.Task.Factory.StartNew( ()=>{ theTask(theParam); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default );
        }


        public static void beginTaskInNewThread(Action<object, object> theTask, object theParam1, object theParam2)
        {
            classInit();
            System.Threading.Tasks.Task.Factory.StartNew( ()=>{ theTask(theParam1, theParam2); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default );
        }

        public static void beginTaskInNewThread(Action<object, object, object> theTask, object theParam1, object theParam2, object theParam3) 
        {
            classInit();
            System.Threading.Tasks.Task.Factory.StartNew( ()=>{ theTask(theParam1, theParam2, theParam3); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default );
        }

        /// <summary>
        /// The invokeTask overloads and invokeModelTask run the delegate on the calling thread and
        /// return only when it finishes, passing any exception straight to the caller.
        /// </summary>
        public static void invokeTask(Action theTask)
        {
            classInit();
            theTask();
        }

        public static void invokeTask(Action<object> theTask, object theParam)
        {
            classInit();
            theTask(theParam);
        }

        public static void invokeTask(Action<object, object> theTask, object theParam1, object theParam2)
        {
            classInit();
            theTask(theParam1, theParam2);
        }

        public static void invokeModelTask(Action<Rendering.Model.MdlModel, Rendering.Model.MdlSkeleton> theTask, Rendering.Model.MdlModel theModel, Rendering.Model.MdlSkeleton theSkeleton)
        {
            classInit();
            theTask(theModel, theSkeleton);
        }


        // INSTANCE /////////////////////////////////////////////////

        public void dispose()
        {
            // Drops the reference without waiting, so the task keeps running and waitTask can no
            // longer block on it.
            this.platformTask = null;
        }

        /// <summary>
        /// Blocks until the task ends, and an exception thrown by the delegate surfaces here
        /// wrapped in an AggregateException. It returns at once if no task was started or after
        /// dispose.
        /// </summary>
        public void waitTask()
        {
            if (this.platformTask != null)
                this.platformTask.Wait();
        }
    }
}
