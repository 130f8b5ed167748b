/*
 * Groups scanned page images into answer-sheet jobs and spreads them over a fixed pool of ten
 * image-processing workers. AddTask counts incoming images, drops duplicates, and buffers pages
 * until a sheet is complete: one, two or four pages, as set by the first paper template. It then
 * hands the group to a background routine that claims the first idle worker, runs it, marks each
 * page Finished and removes it from the shared list. State and removal changes reach subscribers
 * through events raised on the Rx default scheduler. OnImageProcessFinish raises a per-task finish
 * event and arms a one-second timer that raises the same event with null arguments once the list
 * is empty.
 */
namespace FenreNex.Scan {
	using System;

	using System.Threading;
	using System.Threading.Tasks;
	using System.Reactive.Linq;
	using System.Reactive.Concurrency;
	using System.Collections.Generic;
	using System.Reactive.Disposables;
	using System.Linq;
	using System.Windows;

	using FenreNex.Data;
	using System.IO;
	using FenreNex.Scan;
	using System.Diagnostics;
	using EvmeRen.Util;
	using System.Runtime.InteropServices;

	public class MT_TaskQueue {
		/// <summary>
		/// Returns the native OS thread id, not the managed thread id, for the log prefixes built
		/// by get_cur_time.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern uint GetCurrentThreadId();

		private TaskHandler defaultTaskHandler;
		public class AddTaskEventArgs : EventArgs {
			public TaskData TaskData { get; set; }
			public AddTaskEventArgs() { }
		}
		public class RemoveTaskEventArgs : EventArgs {
			public TaskData TaskData { get; set; }
			public RemoveTaskEventArgs(TaskData taskData) {
				this.TaskData = taskData;
			}
		}

		public class TaskStateChangedEventArgs : EventArgs {
			public TaskData TaskData { get; set; }
			public TaskState OldState { get; set; }
			public TaskState NewState { get; set; }
			public TaskStateChangedEventArgs() { }
		}

		public class TaskFinishEventArgs {
			public TaskData TaskData { get; set; }
			public TaskFinishEventArgs(TaskData taskData) {
				this.TaskData = taskData;
			}
		}

		//回调

		public event EventHandler<AddTaskEventArgs> AddTaskEvent;
		public event EventHandler<RemoveTaskEventArgs> RemoveTaskEvent;
		public event EventHandler<TaskStateChangedEventArgs> TaskStateChangedEvent;
		public event EventHandler<TaskFinishEventArgs> TaskFinishEvent;

		/// <summary>
		/// Holds the first three pages of a four-page sheet until the fourth arrives; AddTask
		/// clears it right after dispatching the group.
		/// </summary>
		private List<ScanViewModel.ImageProcessTaskData> m_first_TaskData_list = new List<ScanViewModel.ImageProcessTaskData>();
		private ScanMultData scanMultData;
		private ScanViewModel m_scanVM;
		private Thread m_check_queue_thread;

		/// <summary>
		/// Jobs waiting for CheckQueue, as (first page, second page, scan order); CreateDelayTask2
		/// is the producer.
		/// </summary>
		private Queue<Tuple<TaskData, TaskData, int>> m_queue = new Queue<Tuple<TaskData, TaskData, int>>();
		private Tuple<TaskData, TaskData, int> m_pending_item;

		/// <summary>
		/// Every accepted task not yet removed; it is also the lock object for Count, the duplicate
		/// check and removal.
		/// </summary>
		protected readonly List<TaskData> list;
		private Stopwatch stopwatch;
		private AutoResetEvent autoResetEvent;
		private Boolean waitClear;
		/// <summary>
		/// Sets both the worker count and the ImgProcess slot numbers: workers use slots 0 to 9,
		/// and slot 10 (MAX_THREAD itself) serves setup done outside any worker.
		/// </summary>
		private const int MAX_THREAD = 10;
		private List<MT_ImageProcessTask> m_threads;
		
		public delegate void TaskHandler(TaskData taskData);

		/// <summary>
		/// Odd-numbered page of a two-page sheet, waiting for its even partner.
		/// </summary>
		private ScanViewModel.ImageProcessTaskData m_first_TaskData;
		/// <summary>
		/// One-based count of accepted images since the last Reset; it drives sheet grouping and
		/// scan numbering.
		/// </summary>
		private int m_current_scan_image_index = 0;

		public MT_TaskQueue(ScanViewModel scanVM, ScanMultData scanMultData) {
			m_scanVM = scanVM;
			this.scanMultData = scanMultData;
			list = new List<TaskData>();

			m_threads = new List<MT_ImageProcessTask>();

			for (int i = 0; i < MAX_THREAD; i++) {
				var mtt = new MT_ImageProcessTask(i, scanVM, this.scanMultData, this);
				m_threads.Add(mtt);
			}

			// Template setup runs only for a single template; each worker slot gets it, and
			// per-worker test info and scan directory are set only when there is exactly one test.
			if (scanMultData.paperTemplateCount == 1) {
				for (int index = 0; index < MAX_THREAD; ++index) {
					var s = ImgProcess.SetPaperTemplate(index, this.scanMultData.paperTemplateInfos[0].source);

					if (scanMultData.testInfos.Length == 1) {
						m_threads[index].scanData.testInfo = scanMultData.testInfos[0];
						m_threads[index].scanData.SetScanDirPath(index);
					}
				}

				// Slot 10 gets the template plus an output directory under the temp folder named
				// by the test id; testInfos[0] is read here, so at least one test info is
				// required.
				int num = ImgProcess.SetPaperTemplate(MAX_THREAD, this.scanMultData.paperTemplateInfos[0].source);
				long testID = this.scanMultData.testInfos[0].testID;
				String tempFileDir = Path.Combine(App.TempDir, testID.ToString());
				EvmeRen.Util.FileUtil.CreateDirectory(tempFileDir);
				ImgProcess.SetOutputDirectory(MAX_THREAD, tempFileDir);

			}
		}

		/// <summary>
		/// Pushes the new scan data to all ten workers; the queue's own scanMultData field is not
		/// replaced.
		/// </summary>
		public void RefreshScanData(ScanMultData scanMultData) {
			for(int i=0; i < MAX_THREAD; i++) {
				var mtt = m_threads[i];
				mtt.RefreshScanData(scanMultData.scanData);
			}
		}

		public int Count {
			get { lock (list) { return list.Count; } } }

		/// <summary>
		/// Unlike ResetParameters, this also restarts page counting and empties the pairing
		/// buffers, so the next image is treated as page one of a new sheet and re-runs the slot-10
		/// setup.
		/// </summary>
		public void Reset() {
			m_current_scan_image_index = 0;
			m_first_TaskData = null;
			m_first_TaskData_list.Clear();
			foreach(var mtt in m_threads) {
				mtt.ResetParameters();
			}
		}

		public void ResetParameters() {
			foreach (var mtt in m_threads) {
				mtt.ResetParameters();
			}
		}

		private static readonly object m_threads_lock = new object();
		/// <summary>
		/// Claims the worker inside the lock by setting IsRunning, so two concurrent callers never
		/// get the same one; returns null when all ten are busy. The lock is static, shared by
		/// every queue instance.
		/// </summary>
		private MT_ImageProcessTask GetFirstIdleTask() {
			lock (m_threads_lock) {
				MT_ImageProcessTask mtitTask = null;
				foreach (var mtit in m_threads) {
					if (!mtit.IsRunning) {
						Console.WriteLine(get_cur_time() + "find idle thread. GetCurrentThreadId()={0}", GetCurrentThreadId());
						mtitTask = mtit;
						mtit.IsRunning = true;
						break;
					}
				}
				return mtitTask;
			}
		}
		public void AddTask(ScanViewModel.ImageProcessTaskData taskData) {
			// The page counter rises before the duplicate check; a rejected duplicate takes its
			// step back, so sheet grouping and numbering stay as they were.
			m_current_scan_image_index++;

			bool isQuickMode = m_scanVM.IsQuickMode;

			// Only the first image since Reset is fed to slot 10, after its template is set again.
			if (m_current_scan_image_index == 1) {
				int num = ImgProcess.SetPaperTemplate(MAX_THREAD, this.scanMultData.paperTemplateInfos[0].source);
				int imgIndex = ImgProcess.PutOriginalImage2(isQuickMode, MAX_THREAD, taskData.imageFilePath, 0, null, 0, ImgProcess.FLAG_IGNORE_EXAMPAPERNUMBER | ImgProcess.FLAG_DETECT_BLANK_PAGE | ImgProcess.FLAG_IGNORE_EXAMINEENUMBER);
			}

			lock (list) {
				// Duplicates are found with whatever equality TaskData defines.
				if (!list.Contains(taskData)) {
					list.Add(taskData);
				} else {
					ScanViewModel.ImageProcessTaskData tmp = taskData as ScanViewModel.ImageProcessTaskData;
					if (tmp != null) {
						Console.WriteLine("重复添加taskData. imageFilePath={0}", tmp.imageFilePath);
					} else {
						Console.WriteLine("重复添加taskData. {0}", taskData.GetType().ToString());
					}
					m_current_scan_image_index--;
					return;
				}
			}

			// Two-page sheet number is the counter rounded up by halves: image 3 gives 1 + 1 = 2,
			// image 4 gives 2 + 0 = 2.
			var curScanningNumber = m_current_scan_image_index/2 + m_current_scan_image_index % 2;
			// Four-page sheets number by fours instead: image 4 gives (3 / 4) + 1 = 1, image 5
			// gives (4 / 4) + 1 = 2.
			if (scanMultData.paperTemplateInfos[0].pageCount == 4) {
				curScanningNumber = ( m_current_scan_image_index - 1 ) / 4 + 1;
			}
			if (scanMultData.paperTemplateInfos[0].pageCount == 1) {
				System.Console.WriteLine("单页答题卡的处理,m_current_scan_image_index=" + m_current_scan_image_index);
				// One-page sheets pass the raw counter, so each image is its own sheet number.
				CreateTask_OnePage(taskData, null, m_current_scan_image_index);
			}
			else if (scanMultData.paperTemplateInfos[0].pageCount == 4) {
				// On every fourth image the buffer holds exactly the three earlier pages, which go
				// out with the current one.
				if (m_current_scan_image_index  % 4 == 0) {
					CreateTask4(m_first_TaskData_list[0], m_first_TaskData_list[1], m_first_TaskData_list[2], taskData, curScanningNumber);
					m_first_TaskData_list.Clear();
				}
				else {
					m_first_TaskData_list.Add(taskData);
				}
			} else { //两页答题卡
				// Odd images wait in m_first_TaskData; each even image completes the pair and
				// dispatches it.
				if (m_current_scan_image_index % 2 == 1) {
					m_first_TaskData = taskData;
				}
				else {
					CreateTask(m_first_TaskData, taskData, curScanningNumber);
					m_first_TaskData = null;
				}
			}
		}

		private bool isRunning = false;
		private System.Timers.Timer finishTimer;

		/// <summary>
		/// Drains the list one task at a time: each pass finishes and removes the previous task,
		/// then takes the next Init task and marks it Processing.
		/// </summary>
		private void taskAction() {
			isRunning = true;
			TaskData curTaskData = null;
			while (true) {
				lock (list) {
					if (curTaskData != null) {
						if (curTaskData.state == TaskState.Processing)
							ChangeTaskState(curTaskData, TaskState.Finished);

						removeTask(curTaskData);
						curTaskData = null;
					}
					// Once the list is empty, a waiter is signalled if waitClear is set, and the
					// loop exits.
					if (list.Count == 0) {
						if (waitClear) {
							autoResetEvent.Set();
						}
						return;
					}

					curTaskData = list.First();
					// A first task not in Init state is dropped without processing so the loop
					// cannot stall on it.
					if (curTaskData.state != TaskState.Init) {
						Console.WriteLine("action wrong state = " + curTaskData.state);
						removeTask(curTaskData);
						curTaskData = null;
						continue;
					}

					ChangeTaskState(curTaskData, TaskState.Processing);
				}
			}
		}

		/// <summary>
		/// With a finish handler attached, a one-second timer later checks whether all work is
		/// done; a newer completion stops the timer of the one before.
		/// </summary>
		private void completeTask(TaskData taskData) {
			if (TaskFinishEvent != null) {
				isRunning = false;
				// Only the latest completion's timer may raise the all-done event.
				finishTimer?.Stop();
				System.Timers.Timer timer = finishTimer = new System.Timers.Timer();
				timer.Interval = 1000;
				timer.Elapsed += Timer_Elapsed;
				timer.Start();
			}
			
		}
		/// <summary>
		/// Raises the finish event with null arguments, meaning all work is done, only if no
		/// completion came after this timer was armed and the list is empty.
		/// </summary>
		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			if (!isRunning && Count == 0) {
				Observable.Start(() => {
					TaskFinishEvent?.Invoke(this, null);
				}).Subscribe();
			}
			// The timer is stopped whatever the outcome, so it fires at most once; a
			// System.Timers.Timer repeats by default.
			var timer = sender as System.Timers.Timer;
			timer.Stop();
		}

		/// <summary>
		/// Arms the all-done timer first, then raises the per-task finish event carrying this task.
		/// </summary>
		public void OnImageProcessFinish(ScanViewModel.ImageProcessTaskData taskData) {
			completeTask(taskData);
			var task_finish_args = new TaskFinishEventArgs(taskData);

			Observable.Start(() => {
				TaskFinishEvent?.Invoke(this, task_finish_args);
			}).Subscribe();
		}

		/// <summary>
		/// The list is updated under its lock; the removal event is raised afterwards, outside the
		/// lock, on the Rx scheduler.
		/// </summary>
		private void removeTask(TaskData taskData) {
			lock (list) {
				list.Remove(taskData);
			}

			if (RemoveTaskEvent != null)
				Observable.Start(() => RemoveTaskEvent(this, new RemoveTaskEventArgs(taskData))).Subscribe();
		}

		/// <summary>
		/// The old state is captured before the change so the event carries both; setting the same
		/// state again raises nothing.
		/// </summary>
		public void ChangeTaskState(TaskData item, TaskState newState) {
			TaskState oldState = item.state;
			if (oldState != newState) {
				item.state = newState;
				if (TaskStateChangedEvent != null) {
					Observable.Start(() => TaskStateChangedEvent(this, new TaskStateChangedEventArgs {
						TaskData = item,
						OldState = oldState,
						NewState = newState
					})).Subscribe();
				}
			}
		}

		/// <summary>
		/// The awaited Task.Run finishes as soon as the async void CreateDelayTask_OnePage reaches
		/// its first await, so this wrapper does not wait for the processing itself.
		/// </summary>
		private async void CreateTask_OnePage(ScanViewModel.ImageProcessTaskData taskdata1, ScanViewModel.ImageProcessTaskData taskdata2, int processNumber) {
			await Task.Run(() => {
				CreateDelayTask_OnePage(taskdata1, taskdata2, processNumber);
			});
		}

		/// <summary>
		/// Same pattern as CreateTask_OnePage for a four-page group.
		/// </summary>
		private async void CreateTask4(ScanViewModel.ImageProcessTaskData taskdata1, ScanViewModel.ImageProcessTaskData taskdata2, 
			ScanViewModel.ImageProcessTaskData taskdata3, ScanViewModel.ImageProcessTaskData taskdata4, int processNumber) {
			await Task.Run(() => {
				CreateDelayTask4(taskdata1, taskdata2, taskdata3, taskdata4, processNumber);
			});
		}

		/// <summary>
		/// Same pattern for a two-page pair.
		/// </summary>
		private async void CreateTask(ScanViewModel.ImageProcessTaskData taskdata1, ScanViewModel.ImageProcessTaskData taskdata2, int processNumber) {
			await Task.Run(() => {
				CreateDelayTask(taskdata1, taskdata2, processNumber);
			});
		}

		/// <summary>
		/// Log prefix: local time to milliseconds, then the native thread id.
		/// </summary>
		private String get_cur_time() {
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + GetCurrentThreadId().ToString() + " ";
		}

		/// <summary>
		/// Polls m_queue every 100 ms and, for each job, polls every 50 ms for an idle worker; the
		/// queue lock is held only while dequeuing.
		/// </summary>
		private void CheckQueue() {
			while (true) {
				Tuple<TaskData, TaskData, int> temp = null;
				lock (m_queue) {
					if (m_queue.Count > 0) {
						temp = m_queue.Dequeue();
					}
				}
				if (temp == null) {
					Thread.Sleep(100);
					continue;
				}

				var mtt = GetFirstIdleTask();
				while (mtt == null) {
					Thread.Sleep(50);
					mtt = GetFirstIdleTask();
				}
				mtt.SetImages(temp.Item1, temp.Item2, temp.Item3); //temp.Item3是扫描顺序。

				// The worker's Start runs on a pool task; the continuation marks both pages
				// Finished, removes them and resets the task, or logs the exception.
				Task<MT_ImageProcessTaskResult> newtask = new Task<MT_ImageProcessTaskResult>(mtt.Start);
				newtask.Start();
				newtask.ContinueWith((p) => {
					if (p.Status == TaskStatus.RanToCompletion) {
						Console.WriteLine(get_cur_time() + "任务{0}的返回结果：{1} ；{2}", mtt.m_thread_index, ((ScanViewModel.ImageProcessTaskData)p.Result.m_taskData1).imageFilePath, ((ScanViewModel.ImageProcessTaskData)p.Result.m_taskData2).imageFilePath);
						ChangeTaskState(p.Result.m_taskData1, TaskState.Finished);
						ChangeTaskState(p.Result.m_taskData2, TaskState.Finished);
						removeTask(p.Result.m_taskData1);
						removeTask(p.Result.m_taskData2);
						p.Result.m_imageProcessTask.Reset();
					} else {
						Console.WriteLine(get_cur_time() + "任务{0}发生异常:{1}", mtt.m_thread_index, p.Exception.Message);
						p.Result.m_imageProcessTask.Reset();
					}
				});
			}
		}

		/// <summary>
		/// Enqueues a job for the CheckQueue consumer instead of processing it directly.
		/// </summary>
		private void CreateDelayTask2(TaskData taskdata1, TaskData taskdata2, int processNumber) {
			lock (m_queue) {
				m_queue.Enqueue(new Tuple<TaskData, TaskData, int>(taskdata1, taskdata2, processNumber));
			}
		}
		private async void CreateDelayTask(ScanViewModel.ImageProcessTaskData taskdata1, ScanViewModel.ImageProcessTaskData taskdata2, int processNumber) {
			// The one-millisecond delay makes the rest of the method run as a continuation rather
			// than inline in the caller.
			await Task.Delay(1);

			var mtt = GetFirstIdleTask();
			while (mtt == null) {
				await Task.Delay(100);
				mtt = GetFirstIdleTask();
			}

			// The FileInfo objects are used only for the file names in the log text.
			FileInfo fi1 = new FileInfo(taskdata1.filename);
			FileInfo fi2 = new FileInfo(taskdata2.filename);
			string strfiles = string.Format(" CreateTask({0},{1})", fi1.Name, fi2.Name);
			// Both pages of the sheet get the same scan number.
			taskdata1.ScanningNumber = processNumber;
			taskdata2.ScanningNumber = processNumber;
			Console.WriteLine(get_cur_time() + "延时任务开始" + strfiles + " threadid=" + mtt.m_thread_index + " CurrentThreadId=" + GetCurrentThreadId());

			mtt.SetImages(taskdata1, taskdata2, processNumber);

			// Start runs synchronously here; only after it returns are the result's pages marked
			// Finished and removed.
			MT_ImageProcessTaskResult Result = mtt.Start();
			ChangeTaskState(Result.m_taskData1, TaskState.Finished);
			ChangeTaskState(Result.m_taskData2, TaskState.Finished);
			removeTask(Result.m_taskData1);
			removeTask(Result.m_taskData2);
			Console.WriteLine(get_cur_time() + "延时任务结束" + strfiles+" threadid=" + mtt.m_thread_index + " CurrentThreadId=" + GetCurrentThreadId());
			Result.m_imageProcessTask.Reset();
		}

		/// <summary>
		/// Four-page variant of CreateDelayTask: all four pages share one scan number, and the
		/// worker runs Start4.
		/// </summary>
		private async void CreateDelayTask4(ScanViewModel.ImageProcessTaskData taskdata1, ScanViewModel.ImageProcessTaskData taskdata2, 
			ScanViewModel.ImageProcessTaskData taskdata3, ScanViewModel.ImageProcessTaskData taskdata4, int processNumber) {
			await Task.Delay(1);
			var mtt = GetFirstIdleTask();
			while (mtt == null) {
				await Task.Delay(100);
				mtt = GetFirstIdleTask();
			}
			FileInfo fi1 = new FileInfo(taskdata1.filename);
			FileInfo fi2 = new FileInfo(taskdata2.filename);
			FileInfo fi3 = new FileInfo(taskdata3.filename);
			FileInfo fi4 = new FileInfo(taskdata4.filename);
			// The log names only the first two of the four files.
			string strfiles = string.Format(" CreateTask({0},{1})", fi1.Name, fi2.Name);
			taskdata1.ScanningNumber = processNumber;
			taskdata2.ScanningNumber = processNumber;
			taskdata3.ScanningNumber = processNumber;
			taskdata4.ScanningNumber = processNumber;
			Console.WriteLine(get_cur_time() + "延时任务开始" + strfiles + " threadid=" + mtt.m_thread_index + " CurrentThreadId=" + GetCurrentThreadId());
			mtt.SetImages(taskdata1, taskdata2, taskdata3, taskdata4, processNumber);

			MT_ImageProcessTaskResult Result = mtt.Start4();
			ChangeTaskState(Result.m_taskData1, TaskState.Finished);
			ChangeTaskState(Result.m_taskData2, TaskState.Finished);
			ChangeTaskState(Result.m_taskData3, TaskState.Finished);
			ChangeTaskState(Result.m_taskData4, TaskState.Finished);
			removeTask(Result.m_taskData1);
			removeTask(Result.m_taskData2);
			removeTask(Result.m_taskData3);
			removeTask(Result.m_taskData4);
			Console.WriteLine(get_cur_time() + "延时任务结束" + strfiles + " threadid=" + mtt.m_thread_index + " CurrentThreadId=" + GetCurrentThreadId());
			Result.m_imageProcessTask.Reset();
		}
		/// <summary>
		/// From CreateTask_OnePage taskdata2 is null, so only the first task is numbered, finished
		/// and removed.
		/// </summary>
		private async void CreateDelayTask_OnePage(ScanViewModel.ImageProcessTaskData taskdata1, ScanViewModel.ImageProcessTaskData taskdata2, int processNumber) {
			await Task.Delay(1);

			var mtt = GetFirstIdleTask();
			while (mtt == null) {
				await Task.Delay(100);
				mtt = GetFirstIdleTask();
			}

			taskdata1.ScanningNumber = processNumber;
			mtt.SetImages(taskdata1, taskdata2, processNumber);

			MT_ImageProcessTaskResult Result = mtt.Start();
			ChangeTaskState(Result.m_taskData1, TaskState.Finished);
			removeTask(Result.m_taskData1);
			Result.m_imageProcessTask.Reset();
		}

		/// <summary>
		/// Claims a worker by polling back to back, then runs it on a pool task with the same
		/// continuation as CheckQueue.
		/// </summary>
		private void CreateDelayTask_del(TaskData taskdata1, TaskData taskdata2, int processNumber) {

			var mtt = GetFirstIdleTask();
			while (mtt == null) {
				mtt = GetFirstIdleTask();
			}

			FileInfo fi1 = new FileInfo((taskdata1 as ScanViewModel.ImageProcessTaskData).filename);
			FileInfo fi2 = new FileInfo((taskdata2 as ScanViewModel.ImageProcessTaskData).filename);
			string strfiles = string.Format(" CreateTask({0},{1})", fi1.Name, fi2.Name);

			Console.WriteLine(get_cur_time() + "延时任务开始" + strfiles + " threadid=" + mtt.m_thread_index + " CurrentThreadId=" + GetCurrentThreadId());

			mtt.SetImages(taskdata1, taskdata2, processNumber);

			Task<MT_ImageProcessTaskResult> newtask = new Task<MT_ImageProcessTaskResult>(mtt.Start);
			newtask.Start();

			newtask.ContinueWith((p) => {
				if (p.Status == TaskStatus.RanToCompletion) {
					Console.WriteLine(get_cur_time() + "任务{0}的返回结果：{1} ；{2}", mtt.m_thread_index, ((ScanViewModel.ImageProcessTaskData)p.Result.m_taskData1).imageFilePath, ((ScanViewModel.ImageProcessTaskData)p.Result.m_taskData2).imageFilePath);
					ChangeTaskState(p.Result.m_taskData1, TaskState.Finished);
					ChangeTaskState(p.Result.m_taskData2, TaskState.Finished);
					removeTask(p.Result.m_taskData1);
					removeTask(p.Result.m_taskData2);
					p.Result.m_imageProcessTask.Reset();
				} else {
					Console.WriteLine(get_cur_time() + "任务{0}发生异常:{1}", mtt.m_thread_index, p.Exception.Message);
					p.Result.m_imageProcessTask.Reset();
				}
			});
		}
	}
}
