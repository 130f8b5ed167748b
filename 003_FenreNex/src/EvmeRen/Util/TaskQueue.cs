/*
 * Runs queued tasks in the order they were added, on a background worker loop that
 * Observable.Start launches when AddTask takes the list from empty to one item. The task being run
 * stays at the head of the list and is removed only after its handler returns, so every access to
 * the list is guarded by locking it. Clear and CancelOneTask flag tasks through cancelling, and
 * most events are raised on pool threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Timers;

namespace EvmeRen.Util
{
    /// <summary>
    /// ChangeTaskState moves state, ms receives the handler's run time, and cancelling makes the
    /// worker skip the handler.
    /// </summary>
    public class TaskData
    {
        public TaskState state = TaskState.Pending;
        public long ms;

        public TaskQueue.TaskHandler taskHandler;
        public bool cancelling = false;
    }

    public class TaskQueue
    {
        /// <summary>
        /// Every event except ClearTaskEvent is raised through Observable.Start, so subscribers run
        /// later on a pool thread with no guaranteed order.
        /// </summary>
        public event EventHandler<AddTaskEventArgs> AddTaskEvent;
        public event EventHandler<RemoveTaskEventArgs> RemoveTaskEvent;
        public event EventHandler<TaskStateChangedEventArgs> TaskStateChangedEvent;
        public event EventHandler<TaskFinishEventArgs> TaskFinishEvent;
        public event EventHandler<ClearTaskEventArgs> ClearTaskEvent;

        public class AddTaskEventArgs : EventArgs
        {
            public TaskData TaskData { get; set; }
        }

        public class RemoveTaskEventArgs : EventArgs
        {
            public TaskData TaskData { get; set; }

            public RemoveTaskEventArgs(TaskData taskData)
            {
                TaskData = taskData;
            }
        }

        public class TaskStateChangedEventArgs : EventArgs
        {
            public TaskData TaskData { get; set; }
            public TaskState OldState { get; set; }
            public TaskState NewState { get; set; }
        }

        public class TaskFinishEventArgs
        {
            public TaskData TaskData { get; set; }

            public TaskFinishEventArgs(TaskData taskData)
            {
                TaskData = taskData;
            }
        }

        public class ClearTaskEventArgs : EventArgs
        {
            public List<TaskData> TaskDatas { get; set; }

            public ClearTaskEventArgs(List<TaskData> taskDatas)
            {
                TaskDatas = taskDatas;
            }
        }

        //

        public delegate void TaskHandler(TaskData taskData);

        public delegate bool SelectTaskDelegate(TaskData taskData);

        //

        private readonly string TAG;

        #region Properties

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        public bool IsEmpty
        {
            get
            {
                return Count == 0;
            }
        }

        #endregion Properties

        //

        private TaskHandler defaultTaskHandler;

        // Keep
        protected readonly List<TaskData> list;

        private Stopwatch stopwatch;
        /// <summary>
        /// Exists only during a Clear(true) on a processing task; the worker sets it when the list
        /// empties.
        /// </summary>
        private AutoResetEvent autoResetEvent;
        private bool waitClear;

        /// <summary>
        /// Cleared only in completeTask, and only when TaskFinishEvent has subscribers; the finish
        /// timer checks it.
        /// </summary>
        private bool isRunning;

        public TaskQueue(TaskHandler defaultTaskHandler, string tag = null)
        {
            TAG = (tag == null) ? GetType().ToString() : tag;
            this.defaultTaskHandler = defaultTaskHandler;
            list = new List<TaskData>();
            stopwatch = new Stopwatch();
            Console.WriteLine($"{TAG} created");
        }

        public void Clear(bool wait)
        {
            Console.WriteLine($"{TAG} clear begin");
            var sw = new Stopwatch();
            sw.Restart();
            lock (list)
            {
                // 보류들을 먼저 없앤다
                int cnt = list.Count;
                if (cnt > 1)
                {
                    // Raised synchronously; IndexOf finds the first occurrence, so later copies of
                    // the head object are removed but not reported.
                    clearTask(list.FindAll(t => list.IndexOf(t) != 0));
                    list.RemoveRange(1, cnt - 1);
                    cnt = 1;
                }
                // 진행중인 놈
                if (cnt == 1)
                {
                    TaskData taskData = list.First();
                    if (taskData.state == TaskState.Processing)
                    {
                        // 진행중인게 뭔지 우선 체크
                        // 다른 TaskHandler 들이 갑자기 실행되지 않게 하기위해서
                        // 진행중인 놈에 취소 표시
                        taskData.cancelling = true;
                        // Without wait, a processing task is only flagged; if its handler has
                        // already been invoked, it keeps running unless it reads cancelling
                        // itself.
                        if (wait)
                        {
                            waitClear = true;
                            autoResetEvent = new AutoResetEvent(false);
                        }
                    }
                    else
                    {
                        // A head task that is not processing is dropped unreported; with three
                        // pending tasks, the event lists the last two and this removes the first.
                        list.Clear();
                        cnt = 0;
                    }
                }
            }
            if (wait && waitClear)
            {
                // Returns once the worker finds the list empty, which tasks added in the meantime
                // postpone; each idle second logs a line.
                while (!autoResetEvent.WaitOne(1000))
                {
                    Console.WriteLine($"{TAG} clear wait one");
                }
                lock (list)
                {
                    waitClear = false;
                    autoResetEvent.Close();
                    autoResetEvent.Dispose();
                    autoResetEvent = null;
                }
            }
            sw.Stop();
            Console.WriteLine($"{TAG} clear end, {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Runs on Clear's thread while it holds the list lock, so handlers must not wait on other
        /// threads that use the queue.
        /// </summary>
        public void clearTask(List<TaskData> taskDatas)
        {
            if (ClearTaskEvent != null)
            {
                ClearTaskEvent(this, new ClearTaskEventArgs(taskDatas));
            }
        }

        public void AddTask(TaskData taskData)
        {
            lock (list)
            {
                // The running task stays at the head, so a count of one after adding means nothing
                // was queued, and the worker is started here.
                list.Add(taskData);
                //
                if (AddTaskEvent != null)
                {
                    Observable.Start(() => AddTaskEvent(this, new AddTaskEventArgs { TaskData = taskData })).Subscribe();
                }
                //
                if (list.Count == 1)
                    Observable.Start(taskAction).Subscribe();
            }
        }

        public void CancelOneTask(SelectTaskDelegate selector)
        {
            lock (list)
            {
                foreach (var taskData in list)
                {
                    if (selector(taskData))
                    {
                        // Pending and processing tasks are only flagged, and a flagged pending
                        // task later passes through without its handler being called. Tasks in any
                        // other state are removed at once.
                        if (taskData.state == TaskState.Pending || taskData.state == TaskState.Processing) taskData.cancelling = true;
                        else removeTask(taskData);
                        // Breaking right after a possible Remove keeps foreach from advancing over
                        // the changed list, which would throw.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every caller holds the list lock when calling this.
        /// </summary>
        private void removeTask(TaskData taskData)
        {
            list.Remove(taskData);
            //
            if (RemoveTaskEvent != null)
            {
                Observable.Start(() => RemoveTaskEvent(this, new RemoveTaskEventArgs(taskData))).Subscribe();
            }
        }

        public void ChangeTaskState(TaskData item, TaskState newState)
        {
            var oldState = item.state;
            if (oldState == newState) return;
            item.state = newState;
            if (TaskStateChangedEvent != null)
            {
                Observable.Start(() => TaskStateChangedEvent(this, new TaskStateChangedEventArgs
                {
                    TaskData = item,
                    OldState = oldState,
                    NewState = newState
                })).Subscribe();
            }
        }

        private void taskAction()
        {
            isRunning = true;
            TaskData cur = null;
            while (true)
            {
                lock (list)
                {
                    // Wraps up the previous pass: a Processing task becomes Finished, a task whose
                    // handler threw stays Canceled, and then it is removed.
                    if (cur != null)
                    {
                        if (cur.state == TaskState.Processing)
                            ChangeTaskState(cur, TaskState.Finished);
                        removeTask(cur);
                        cur = null;
                    }
                    if (list.Count == 0)
                    {
                        if (waitClear)
                        {
                            autoResetEvent.Set();
                        }
                        completeTask(cur);
                        break;
                    }
                    cur = list.First();
                    // Only Pending tasks run; for example, a task added as Finished is logged and
                    // dropped without being run.
                    if (cur.state != TaskState.Pending)
                    {
                        Console.WriteLine($"{TAG} action wrong state = {cur.state}");
                        removeTask(cur);
                        cur = null;
                        continue;
                    }
                    ChangeTaskState(cur, TaskState.Processing);
                }
                //
                stopwatch.Restart();
                // Runs outside the lock so other calls are not blocked; a flagged task is skipped
                // but still ends Finished with a near-zero ms.
                if (!cur.cancelling)
                {
                    try
                    {
                        if (cur.taskHandler != null) cur.taskHandler(cur);
                        else defaultTaskHandler?.Invoke(cur);
                    }
                    catch (Exception)
                    {
                        ChangeTaskState(cur, TaskState.Canceled);
                    }
                }
                stopwatch.Stop();
                cur.ms = stopwatch.ElapsedMilliseconds;
                //
            }
        }

        private void completeTask(TaskData taskData)
        {
            if (TaskFinishEvent != null)
            {
                isRunning = false;
                //
                var t = new System.Timers.Timer
                {
                    Interval = 4000
                };
                // The finish event waits 4000 ms and is dropped if, by then, tasks are queued or a
                // worker has set isRunning again.
                t.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                t.Start();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!isRunning && Count == 0)
            {
                Observable.Start(() =>
                {
                    // Raised with null args, so handlers get no task data.
                    TaskFinishEvent?.Invoke(this, null);
                }).Subscribe();
            }
            //
            var t = sender as System.Timers.Timer;
            t.Stop();
        }
    }
}
