// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.Collections.Generic;
using System.Threading;

namespace Toolkit.Threading
{
	/// <summary>
	/// 登録された作業を、予定時刻の順に 1 本のバックグラウンドスレッドで実行します。
	/// </summary>
	public class WorkerThread : IDisposable
	{
		private readonly List<KeyValuePair<DateTime, IWorkerThreadWork>> works = new List<KeyValuePair<DateTime, IWorkerThreadWork>>();
		private readonly Thread thread;
		private volatile IWorkerThreadWork executingWork;
		private bool disposed;

		public WorkerThread()
		{
			thread = new Thread(Run) { IsBackground = true, Name = "WorkerThread" };
			thread.Start();
		}

		/// <summary>
		/// 作業から例外が漏れた時に発生します。
		/// </summary>
		public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

		/// <summary>
		/// 作業を実行するスレッド。
		/// </summary>
		public Thread Thread
		{
			get { return thread; }
		}

		/// <summary>
		/// 実行中の作業 (無ければ null)。
		/// </summary>
		public IWorkerThreadWork ExecutingWork
		{
			get { return executingWork; }
		}

		/// <summary>
		/// 実行を待っている作業の数。
		/// </summary>
		public int Count
		{
			get { lock (works) return works.Count; }
		}

		/// <summary>
		/// 作業をすぐに実行されるよう登録します。
		/// </summary>
		public void Add(IWorkerThreadWork work)
		{
			Add(work, DateTime.Now);
		}

		/// <summary>
		/// 作業を指定時刻に実行されるよう登録します。同じ時刻の作業は登録順に実行されます。
		/// </summary>
		public void Add(IWorkerThreadWork work, DateTime time)
		{
			lock (works)
			{
				if (disposed)
					throw new ObjectDisposedException(GetType().Name);

				works.Insert(works.FindLastIndex(w => w.Key <= time) + 1, new KeyValuePair<DateTime, IWorkerThreadWork>(time, work));
				Monitor.PulseAll(works);
			}
		}

		/// <summary>
		/// 待っている作業をすべて取り除きます。
		/// </summary>
		public void Clear()
		{
			lock (works)
				works.Clear();
		}

		/// <summary>
		/// 条件に合う待ち作業を取り除きます。
		/// </summary>
		public void RemoveAll(Predicate<IWorkerThreadWork> match)
		{
			lock (works)
				works.RemoveAll(w => match(w.Value));
		}

		/// <summary>
		/// 等しい作業が待っているかどうかを、作業の IEquatable&lt;IWorkerThreadWork&gt; で判定します。
		/// </summary>
		public bool Contains(IWorkerThreadWork work)
		{
			var equatable = work as IEquatable<IWorkerThreadWork>;
			lock (works)
				return works.Exists(w => equatable != null ? equatable.Equals(w.Value) : object.Equals(work, w.Value));
		}

		/// <summary>
		/// 待ち作業を捨ててスレッドを終了させます。以後の Add は ObjectDisposedException になります。
		/// </summary>
		public void Dispose()
		{
			lock (works)
			{
				disposed = true;
				works.Clear();
				Monitor.PulseAll(works);
			}
		}

		private void Run()
		{
			while (true)
			{
				IWorkerThreadWork work;
				lock (works)
				{
					while (true)
					{
						if (disposed)
							return;
						if (works.Count == 0)
						{
							Monitor.Wait(works);
							continue;
						}
						TimeSpan wait = works[0].Key - DateTime.Now;
						if (wait <= TimeSpan.Zero)
							break;
						Monitor.Wait(works, wait < TimeSpan.FromMinutes(1) ? wait : TimeSpan.FromMinutes(1));
					}
					work = works[0].Value;
					works.RemoveAt(0);
					executingWork = work;
				}

				try
				{
					work.DoWork(this);
				}
				catch (Exception ex)
				{
					var handler = UnhandledException;
					if (handler != null)
						handler(this, new UnhandledExceptionEventArgs(ex));
				}
				finally
				{
					executingWork = null;
				}
			}
		}
	}
}
