using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SolvaRel.Tasking
{
    /// <summary>
    /// Runs each loop phase on the tasks whose <see cref="GameLoopTaskAttribute"/> flags include it,
    /// highest priority first; tasks of equal priority run in the order they were added. Activated
    /// and Deactivated reach every task.
    /// </summary>
    public class GameLoopTaskScheduler : IGameLoopTask
    {
        private readonly List<IGameLoopTask> tasks = new List<IGameLoopTask>();

        /// <summary>
        /// One ordered array per GameLoopTaskType, rebuilt on every change, so a task may add or
        /// remove tasks while a phase runs.
        /// </summary>
        private IGameLoopTask[][] phaseTasks = new IGameLoopTask[(int)GameLoopTaskType.EndLoop + 1][];
        private IGameLoopTask[] allTasks;

        public GameLoopTaskScheduler()
        {
            Refresh();
        }

        public void Add(IGameLoopTask task)
        {
            tasks.Add(task);
            Refresh();
        }

        public bool AddUnique(IGameLoopTask task)
        {
            if (tasks.Contains(task)) return false;
            Add(task);
            return true;
        }

        public bool Remove(IGameLoopTask task)
        {
            if (!tasks.Remove(task)) return false;
            Refresh();
            return true;
        }

        private void Refresh()
        {
            var phases = new IGameLoopTask[phaseTasks.Length][];
            for (int i = 0; i < phases.Length; i++)
            {
                var type = (GameLoopTaskType)i;
                phases[i] = tasks.Where(t => GameLoopTaskAttribute.GetAttribute(t.GetType()).Includes(type))
                    .OrderByDescending(t => GameLoopTaskAttribute.GetAttribute(t.GetType()).GetPriority(type)).ToArray();
            }
            phaseTasks = phases;
            allTasks = tasks.OrderByDescending(t => GameLoopTaskAttribute.GetAttribute(t.GetType()).Priority).ToArray();
        }

        public void BeginLoop()
        {
            foreach (var task in phaseTasks[(int)GameLoopTaskType.BeginLoop]) task.BeginLoop();
        }

        public void BeginUpdate(GameTime gameTime)
        {
            foreach (var task in phaseTasks[(int)GameLoopTaskType.BeginUpdate]) task.BeginUpdate(gameTime);
        }

        public void EndUpdate(GameTime gameTime)
        {
            foreach (var task in phaseTasks[(int)GameLoopTaskType.EndUpdate]) task.EndUpdate(gameTime);
        }

        public void BeginDraw(GameTime gameTime)
        {
            foreach (var task in phaseTasks[(int)GameLoopTaskType.BeginDraw]) task.BeginDraw(gameTime);
        }

        public void EndDraw(GameTime gameTime)
        {
            foreach (var task in phaseTasks[(int)GameLoopTaskType.EndDraw]) task.EndDraw(gameTime);
        }

        public void Activated()
        {
            foreach (var task in allTasks) task.Activated();
        }

        public void Deactivated()
        {
            foreach (var task in allTasks) task.Deactivated();
        }

        public void EndLoop()
        {
            foreach (var task in phaseTasks[(int)GameLoopTaskType.EndLoop]) task.EndLoop();
        }
    }
}
