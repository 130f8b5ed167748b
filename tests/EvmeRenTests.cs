/*
 * Exercises the EvmeRen utility classes: ArrayUtil merging, moving and comparing, the CryptoUtil
 * DES round trip, and TaskQueue. TaskQueue runs added tasks one at a time on a worker and reports
 * through events. The queue facts use reset events to hold the running task, so Clear and
 * CancelOneTask act while it is still running.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvmeRen.Util;
using Xunit;

namespace Tests
{
    public class EvmeRenTests
    {
        [Fact]
        public void ArrayMergeAndMove()
        {
            // Merge joins two arrays, puts a single element in front of an array, or appends a
            // single element after it.
            Assert.Equal(new[] { 1, 2, 3, 4 }, ArrayUtil.Merge(new[] { 1, 2 }, new[] { 3, 4 }));
            Assert.Equal(new[] { 0, 1, 2 }, ArrayUtil.Merge(0, new[] { 1, 2 }));
            Assert.Equal(new[] { 1, 2, 3 }, ArrayUtil.Merge(new[] { 1, 2 }, 3));

            var forward = new[] { 'a', 'b', 'c', 'd' };
            // Move takes the element at the first index and inserts it at the second, shifting the
            // elements in between. Moving a from 0 to 2 turns abcd into bcad, and moving d from 3
            // to 1 gives adbc.
            ArrayUtil.Move(forward, 0, 2);
            Assert.Equal("bcad", new string(forward));
            var backward = new[] { 'a', 'b', 'c', 'd' };
            ArrayUtil.Move(backward, 3, 1);
            Assert.Equal("adbc", new string(backward));
        }

        [Fact]
        public void ArrayEquals()
        {
            var bytes = new byte[] { 1, 2, 3 };
            // The cast selects the byte[] overload. Two nulls are equal, one null is not, and
            // otherwise length and every byte must match.
            Assert.True(ArrayUtil.Equals((byte[])null, null));
            Assert.False(ArrayUtil.Equals(bytes, null));
            Assert.False(ArrayUtil.Equals(null, bytes));
            Assert.True(ArrayUtil.Equals(bytes, bytes));
            Assert.True(ArrayUtil.Equals(bytes, new byte[] { 1, 2, 3 }));
            Assert.False(ArrayUtil.Equals(bytes, new byte[] { 1, 2 }));
            Assert.False(ArrayUtil.Equals(bytes, new byte[] { 1, 2, 4 }));
        }

        [Fact]
        public void DesRoundTripAndBadKey()
        {
            string secret = CryptoUtil.EncryptDES("密码 pwd", "12345678key");
            Assert.NotEqual("密码 pwd", secret);
            // The message decrypts under a key that differs from the encrypting key only after its
            // eighth character, so only the first eight characters of the key count.
            Assert.Equal("密码 pwd", CryptoUtil.DecryptDES(secret, "12345678other"));
            // A key shorter than eight characters fails, and no plain text comes back as if encrypted.
            Assert.ThrowsAny<System.Exception>(() => CryptoUtil.EncryptDES("pwd", "short"));
            // Text that is not base64 comes back from DecryptDES unchanged instead of throwing.
            Assert.Equal("not base64!", CryptoUtil.DecryptDES("not base64!", "12345678"));
        }

        [Fact]
        public void TaskQueueRunsTasksInOrderWithStateEvents()
        {
            var tasks = new List<TaskData> { new TaskData(), new TaskData(), new TaskData() };
            var ran = new ConcurrentQueue<int>();
            var changes = new ConcurrentQueue<string>();
            var done = new CountdownEvent(3);
            // These TaskData objects have no taskHandler of their own, so the handler given to the
            // constructor runs them; it records each task's position in the list.
            var queue = new TaskQueue(t => ran.Enqueue(tasks.IndexOf(t)));
            // The handlers are attached before any AddTask, so no early event is missed.
            queue.TaskStateChangedEvent += (o, e) => changes.Enqueue(e.OldState + ">" + e.NewState);
            queue.RemoveTaskEvent += (o, e) => done.Signal();

            foreach (var task in tasks)
                queue.AddTask(task);

            // RemoveTaskEvent fires once for each finished task, so three signals mean all tasks
            // are done.
            Assert.True(done.Wait(10000));
            Assert.Equal(new[] { 0, 1, 2 }, ran.ToArray());
            Assert.All(tasks, t => Assert.Equal(TaskState.Finished, t.state));
            Assert.True(queue.IsEmpty);
            // State events can still be arriving after the removals, so the check polls until it
            // sees two per task.
            Assert.True(SpinWait.SpinUntil(() => changes.Count == 6, 5000));
            Assert.Equal(3, changes.Count(c => c == "Pending>Processing"));
            Assert.Equal(3, changes.Count(c => c == "Processing>Finished"));
        }

        [Fact]
        public void TaskQueueClearDropsPendingTasks()
        {
            var release = new ManualResetEventSlim();
            var started = new ManualResetEventSlim();
            var ran = new ConcurrentQueue<string>();
            // No queue-wide handler here, so each task must bring its own.
            var queue = new TaskQueue(null);
            List<TaskData> cleared = null;
            queue.ClearTaskEvent += (o, e) => cleared = e.TaskDatas;

            // The first task signals that it has started and then blocks, so the second and third
            // are certainly still pending when Clear runs.
            queue.AddTask(new TaskData { taskHandler = t => { started.Set(); release.Wait(10000); ran.Enqueue("first"); } });
            var second = new TaskData { taskHandler = t => ran.Enqueue("second") };
            var third = new TaskData { taskHandler = t => ran.Enqueue("third") };
            queue.AddTask(second);
            queue.AddTask(third);
            Assert.True(started.Wait(10000));

            // Clear(false) hands the pending tasks to ClearTaskEvent and keeps the running one,
            // which is why Count is 1.
            queue.Clear(false);
            Assert.Equal(new[] { second, third }, cleared);
            Assert.Equal(1, queue.Count);

            release.Set();
            Assert.True(SpinWait.SpinUntil(() => queue.IsEmpty, 10000));
            Assert.Equal(new[] { "first" }, ran.ToArray());
        }

        [Fact]
        public void TaskQueueGoesOnAfterCancelOrThrowOfTheRunningTask()
        {
            var release = new ManualResetEventSlim();
            var started = new ManualResetEventSlim();
            var ran = new ConcurrentQueue<string>();
            var queue = new TaskQueue(null);
            // After release, this task records its run and then throws.
            var first = new TaskData { taskHandler = t => { started.Set(); release.Wait(10000); ran.Enqueue("first"); throw new System.InvalidOperationException(); } };
            queue.AddTask(first);
            Assert.True(started.Wait(10000));

            // The running task stays queued with its worker, so a task added now waits for it.
            queue.CancelOneTask(t => t == first);
            queue.AddTask(new TaskData { taskHandler = t => ran.Enqueue("second") });
            // The cancelled task still counts while its handler runs, so Count is 2.
            Assert.Equal(2, queue.Count);

            // The task that throws is given up, and the worker goes on.
            release.Set();
            Assert.True(SpinWait.SpinUntil(() => queue.IsEmpty, 10000));
            Assert.Equal(new[] { "first", "second" }, ran.ToArray());
            // The Canceled mark outlives the exception, and the second task still ran.
            Assert.Equal(TaskState.Canceled, first.state);
        }
    }
}
