using AdminStudio.Logger;
using AdminStudio.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AdminStudio.ApplicationFramework.Controller
{
    /// <summary>
    /// Since server tasks are often I/O bound, more worker threads are required in the pool
    /// for the best performance. 2 * (logical processors + 1) sounds good.
    /// </summary>
    internal sealed class ControllerScheduler : TaskScheduler
    {
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly List<Thread> _threads = new List<Thread>();
        private int _executedTasks;
        private int _childTasks;

        public ControllerScheduler(int maximumConcurrency)
        {
            // Make the pool of worker threads that will consume and execute the tasks.
            _threads = Enumerable.Range(0, maximumConcurrency).Select(i => CreateExecutionThread(TaskExecutionProc)).ToList();
            // MaximumConcurrencyLevel always reports int.MaxValue here, so this log line does not
            // show the actual thread count passed in.
            Logging.logger.DebugFormat("Starting scheduler with thread limit of {0}", MaximumConcurrencyLevel);
            // Start the worker threads.
            _threads.ForEach(t => t.Start());
        }

        /// <summary>
        /// The number of worker threads is twice the amount of logical processors available plus one.
        /// </summary>
        public ControllerScheduler() : this(2 * (Environment.ProcessorCount + 1)) { }

        private static Thread CreateExecutionThread(ThreadStart threadProc)
        {
            // Background threads never keep the process alive, so queued work can be lost when the
            // process exits.
            Thread thread = new Thread(threadProc) { IsBackground = true };
            // The apartment state has to be set before Start, so it is fixed at creation, and it
            // keeps COM objects used by tasks on single-threaded apartments.
            thread.SetApartmentState(ApartmentState.STA);
            return thread;
        }

        private static Thread CreateExecutionThread(ParameterizedThreadStart threadProc)
        {
            Thread thread = new Thread(threadProc) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            return thread;
        }

        /// <summary>
        /// Consumes the scheduled tasks and executes them on this thread.
        /// </summary>
        private void TaskExecutionProc()
        {
            // Keep consuming tasks & executing them
            // in case this scheduler is in use for
            // quite a long time.
            foreach (Task t in _tasks.GetConsumingEnumerable())
            {
                // Runs the task on the current (STA) thread.
                TryExecuteTask(t);
                // The counter is shared by every worker and by single-task threads, so increments
                // go through Interlocked.
                Interlocked.Increment(ref _executedTasks);

                // Force garbage collection every now and then, COM objects might not be
                // released when the threads are pooled.
                if (_executedTasks >= 10)
                {
                    Logging.logger.Debug("Executing manual garbage collection.");

                    // The check above and this reset are not one atomic step, so two workers can
                    // both collect in the same round.
                    Interlocked.Exchange(ref _executedTasks, 0);
                    // Collect, wait, collect again: the second pass reclaims objects whose
                    // finalizers released COM references during the first wait.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }

        /// <summary>
        /// Runs exactly one task on a dedicated STA thread and then lets the thread end.
        /// </summary>
        private void SingleTaskExecutionProc(object taskInstance)
        {
            MethodHelper.ParamNullCheck(taskInstance);

            Task task = (Task)taskInstance;

            // The cast throws for non-Task input, so this check only matters for a null argument.
            if (task != null)
            {
                TryExecuteTask(task);

                Interlocked.Increment(ref _executedTasks);
            }
        }

        public override int MaximumConcurrencyLevel => int.MaxValue;

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        /// <summary>
        /// Schedules a single task onto the execution queue.
        /// </summary>
        protected override void QueueTask(Task task)
        {
            // An extra thread is added only while child signals remain and the queue would outgrow
            // the fixed worker count; each added thread uses up one signal.
            if (_childTasks > 0 && ((_tasks.Count + 1) > _threads.Count))
            {
                Interlocked.Decrement(ref _childTasks);
                Logging.logger.Debug("Adding a single consumer thread to the pool");
                Thread singleTaskThread = CreateExecutionThread(SingleTaskExecutionProc);
                // The same task is also added to the shared queue below, so the pool and this
                // thread can both pick it up, and TryExecuteTask lets only the first one run it.
                singleTaskThread.Start(task);
            }

            // Add the task into the queue.
            _tasks.Add(task);
        }

        /// <summary>
        /// Inline execution is refused on non-STA callers, so such tasks wait for a worker thread.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Tasks may only be executed inline on an STA thread
            return (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) && TryExecuteTask(task);
        }

        // We would need to serialize the tasks one way or another for arbitrary task schedulers so currently this
        // is not supported
        protected override bool TryDequeue(Task task)
        {
            // Queued tasks are never removed, so a cancelled task stays in the queue until a
            // worker takes it.
            return false;
        }

        /// <summary>
        /// Increments the number of active child tasks
        /// </summary>
        public void SignalChildTask()
        {
            // Each call allows one extra thread in QueueTask when the queue is full.
            Interlocked.Increment(ref _childTasks);
        }
    }
}
