using System;

namespace SolvaRel.Tasking
{
    /// <summary>
    /// Names the loop phases a task takes part in and its priority; a higher priority runs earlier.
    /// The per-phase priorities default to the general priority.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class GameLoopTaskAttribute : Attribute
    {
        /// <summary>
        /// Used for tasks that carry no attribute: every phase at priority 0.
        /// </summary>
        public static readonly GameLoopTaskAttribute Default = new GameLoopTaskAttribute(GameLoopTaskTypeFlag.All);

        public GameLoopTaskAttribute(GameLoopTaskTypeFlag flags)
            : this(flags, 0)
        {
        }

        public GameLoopTaskAttribute(GameLoopTaskTypeFlag flags, int priority)
        {
            Flags = flags;
            Priority = priority;
            PriorityBeginUpdate = PriorityEndUpdate = PriorityBeginDraw = PriorityEndDraw = priority;
        }

        public static GameLoopTaskAttribute GetAttribute(Type type)
        {
            return (GameLoopTaskAttribute)GetCustomAttribute(type, typeof(GameLoopTaskAttribute), true) ?? Default;
        }

        public bool Includes(GameLoopTaskType type)
        {
            return (Flags & (GameLoopTaskTypeFlag)(1 << (int)type)) != 0;
        }

        public int GetPriority(GameLoopTaskType type)
        {
            switch (type)
            {
            case GameLoopTaskType.BeginUpdate: return PriorityBeginUpdate;
            case GameLoopTaskType.EndUpdate: return PriorityEndUpdate;
            case GameLoopTaskType.BeginDraw: return PriorityBeginDraw;
            case GameLoopTaskType.EndDraw: return PriorityEndDraw;
            default: return Priority;
            }
        }

        public GameLoopTaskTypeFlag Flags { get; private set; }

        /// <summary>
        /// Orders BeginLoop and EndLoop, and also Activated and Deactivated, which every task receives.
        /// </summary>
        public int Priority { get; private set; }

        public int PriorityBeginUpdate { get; set; }
        public int PriorityEndUpdate { get; set; }
        public int PriorityBeginDraw { get; set; }
        public int PriorityEndDraw { get; set; }
    }
}
