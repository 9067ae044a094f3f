/*
 * Queues tasks into one blocking collection that background threads, created with the scheduler's
 * thread priority, drain. The threads are made on the first queued task, one per processor, and
 * each takes the next waiting task from the shared collection. Tasks are never run inline, so
 * every task runs on one of these threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Runs tasks on its own background threads (one per processor, started on first use) at a
    /// given thread priority.
    /// </summary>
    public class PriorityScheduler : TaskScheduler
    {
        public static readonly PriorityScheduler BelowNormal = new PriorityScheduler(ThreadPriority.BelowNormal);

        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();

        private readonly ThreadPriority _priority;

        /// <summary>
        /// At least one thread, even if the processor count reads zero.
        /// </summary>
        private readonly int _maximumConcurrencyLevel = Math.Max(1, Environment.ProcessorCount);

        private Thread[] _threads;

        public PriorityScheduler(ThreadPriority priority)
        {
            _priority = priority;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _maximumConcurrencyLevel; }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks;
        }

        protected override void QueueTask(Task task)
        {
            // The task is added before any thread exists; it waits in the collection until a
            // thread starts and takes it.
            _tasks.Add(task);
            if (_threads == null)
            {
                lock (_tasks)
                {
                    // Checked again under the lock, so two first callers racing here start only
                    // one set of threads.
                    if (_threads == null)
                    {
                        var threads = new Thread[_maximumConcurrencyLevel];
                        for (var i = 0; i < threads.Length; i++)
                        {
                            threads[i] = new Thread(() =>
                            {
                                // Blocks while the collection is empty and wakes when QueueTask
                                // adds a task.
                                foreach (var t in _tasks.GetConsumingEnumerable())
                                {
                                    TryExecuteTask(t);
                                }
                            })
                            {
                                Name = string.Format("PriorityScheduler: {0}", i),
                                Priority = _priority,
                                IsBackground = true,
                            };
                            threads[i].Start();
                        }
                        // Assigned only after every thread has started, so a caller that sees a
                        // non-null field skips the lock.
                        _threads = threads;
                    }
                }
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Never inline: the task always runs on a thread of the given priority.
            return false;
        }
    }
}
