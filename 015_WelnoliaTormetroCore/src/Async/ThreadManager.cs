/*
 * Keeps a registry of named thread tasks, keyed by name and guarded by one lock object. The
 * CreateThread overloads pass down to the five-argument form, which rejects a name already in use,
 * builds a ThreadTask, subscribes to its EndRun event and stores it. When a task raises EndRun,
 * Task_EndRun removes it by name, so that name can be used again. AllThreads and AliveThreads
 * return arrays copied under the lock, so callers can iterate them without holding it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Welnolia.Tormetro.Core.Async
{
    class ThreadManager : IThreadManager
    {
        static IThreadManager _instance;

        /// <summary>
        /// 获取所有线程
        /// </summary>
        public IThreadTask[] AllThreads
        {
            get
            {
                lock (_thrLock)
                {
                    // Copies the values into a new array while locked, so later additions or
                    // removals never change what the caller holds.
                    return new List<IThreadTask>(_taskDic.Values).ToArray();
                }
            }
        }

        /// <summary>
        /// 获取所有活动线程
        /// </summary>
        public IThreadTask[] AliveThreads
        {
            get
            {
                lock (_thrLock)
                {
                    List<IThreadTask> list = new List<IThreadTask>();
                    foreach (IThreadTask task in _taskDic.Values)
                    {
                        // Alive is read once per task when the snapshot is taken; a task may stop
                        // right after it is listed.
                        if (task.Alive)
                        {
                            list.Add(task);
                        }
                    }
                    return list.ToArray();
                }
            }
        }

        public static IThreadManager Instance
        {
            get
            {
                // Created on first access; the constructor is private, so this property is the
                // only way to obtain a manager.
                if (_instance == null)
                {
                    _instance = new ThreadManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Every read and write of _taskDic takes this lock, including the removal done from the
        /// EndRun handler.
        /// </summary>
        private object _thrLock = new object();
        private Dictionary<string, IThreadTask> _taskDic = new Dictionary<string, IThreadTask>();

        /// <summary>
        /// 线程管理类
        /// </summary>
        private ThreadManager()
        {
        }

        /// <summary>
        /// 创建任务线程
        /// </summary>
        /// <param name="name">任务名</param>
        /// <param name="taskAction">任务回调方法</param>
        /// <returns>线程任务</returns>
        public IThreadTask CreateThread(string name, Action<object> taskAction)
        {
            // Defaults to the 临时任务 type with normal priority and an interval of 0.
            return CreateThread(name, ThreadTaskType.临时任务, ThreadPriority.Normal, 0, taskAction);
        }

        /// <summary>
        /// 创建循环任务线程
        /// </summary>
        /// <param name="name">任务名</param>
        /// <param name="taskType">任务类型</param>
        /// <param name="interval">执行间隔(毫秒)</param>
        /// <param name="taskAction">任务回调方法</param>
        /// <returns>线程任务</returns>
        public IThreadTask CreateThread(string name, ThreadTaskType taskType, int interval, Action<object> taskAction)
        {
            return CreateThread(name, taskType, ThreadPriority.Normal, interval, taskAction);
        }

        /// <summary>
        /// 创建循环任务线程
        /// </summary>
        /// <param name="name">任务名</param>
        /// <param name="taskType">任务类型</param>
        /// <param name="priority">线程优先级</param>
        /// <param name="interval">执行间隔(毫秒)</param>
        /// <param name="taskAction">任务回调方法</param>
        /// <returns>线程任务</returns>
        public IThreadTask CreateThread(string name, ThreadTaskType taskType, ThreadPriority priority, int interval, Action<object> taskAction)
        {
            lock (_thrLock)
            {
                // The duplicate check and the insert share one lock, so two callers using the same
                // name cannot both register.
                if (_taskDic.ContainsKey(name))
                {
                    throw new Exception("已经存在名称为[" + name + "]的线程");
                }
                ThreadTask task = new ThreadTask(name, taskType, interval, taskAction, priority, this);
                // This handler is what removes the entry; without it, finished tasks stay listed
                // and their names stay blocked.
                task.EndRun += new EventHandler<RunEventArgs>(Task_EndRun);
                _taskDic[name] = task;
                return task;
            }
        }

        void Task_EndRun(object sender, RunEventArgs e)
        {
            lock (_thrLock)
            {
                IThreadTask task = sender as IThreadTask;
                // With this check, an EndRun for a name that is no longer registered does nothing
                // instead of failing.
                if (_taskDic.ContainsKey(task.Name))
                {
                    _taskDic.Remove(task.Name);
                }
            }
        }
        /// <summary>
        /// 获取指定名称的线程
        /// </summary>
        /// <param name="name">线程任务名称</param>
        /// <returns>线程任务</returns>
        public IThreadTask GetThread(string name)
        {
            lock (_thrLock)
            {
                // Returns null rather than throwing for an unknown name or one whose task has
                // already ended.
                if (_taskDic.ContainsKey(name))
                {
                    return _taskDic[name];
                }
                return null;
            }
        }
    }
}
