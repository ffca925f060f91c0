using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed.Services;

namespace MelriLor.PCubed.Tasks
{
    /// <summary>
    /// One step of a server workflow. Run starts it; it ends in Success or Failure and Finish hands
    /// control back to the machine, which follows the matching link.
    /// </summary>
    public abstract class ServerTask
    {
        public enum State
        {
            Waiting,
            Running,
            Success,
            Failure,
        }

        public State CurrentState { get; private set; }

        internal void Run(ServerTaskMachine runner)
        {
            CurrentState = State.Running;
            Execute(runner);
        }

        protected abstract void Execute(ServerTaskMachine runner);

        protected void End(ServerTaskMachine runner, bool success)
        {
            CurrentState = success ? State.Success : State.Failure;
            Finish(runner);
        }

        public virtual void Finish(ServerTaskMachine runner)
        {
            runner.OnTaskFinished(this);
        }

        protected static UserService Users
        {
            get { return CoreObjectManager.ServiceManager.GetService<UserService>(); }
        }
    }

    /// <summary>
    /// Runs a graph of linked tasks from the first one added, following each task's success or
    /// failure link; the args dictionary is shared by the tasks. A task with no link to follow
    /// ends the run with its own result.
    /// </summary>
    public class ServerTaskMachine
    {
        public enum Result
        {
            None,
            Success,
            Failure,
        }

        public Result TaskResult { get; private set; }
        public Dictionary<string, object> Args { get; private set; }

        private readonly List<ServerTask> m_tasks = new List<ServerTask>();
        private readonly Dictionary<ServerTask, ServerTask[]> m_links = new Dictionary<ServerTask, ServerTask[]>();
        private Action<ServerTaskMachine> m_onComplete;
        private bool m_logSteps;

        public void AddServerTasks(params ServerTask[] tasks)
        {
            m_tasks.AddRange(tasks);
        }

        public void LinkServerTask(ServerTask task, ServerTask onSuccess, ServerTask onFailure = null)
        {
            m_links[task] = new[] { onSuccess, onFailure };
        }

        public void Begin(Action<ServerTaskMachine> onComplete, Dictionary<string, object> args, bool logSteps)
        {
            m_onComplete = onComplete;
            Args = args ?? new Dictionary<string, object>();
            m_logSteps = logSteps;
            TaskResult = Result.None;
            RunTask(m_tasks[0]);
        }

        internal void OnTaskFinished(ServerTask task)
        {
            bool success = task.CurrentState == ServerTask.State.Success;
            ServerTask[] links;
            ServerTask next = m_links.TryGetValue(task, out links) ? links[success ? 0 : 1] : null;
            if (next != null)
            {
                RunTask(next);
                return;
            }

            TaskResult = success ? Result.Success : Result.Failure;
            if (m_onComplete != null)
            {
                m_onComplete(this);
            }
        }

        private void RunTask(ServerTask task)
        {
            if (m_logSteps)
            {
                Log.Debug("ServerTaskMachine: " + task.GetType().Name);
            }
            task.Run(this);
        }
    }
}
