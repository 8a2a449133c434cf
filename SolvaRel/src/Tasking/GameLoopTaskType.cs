/*
 * Names the six game loop phases twice: GameLoopTaskType as sequential values and
 * GameLoopTaskTypeFlag as bits. Each flag equals 1 shifted by its phase value, so BeginDraw, 3,
 * becomes 8.
 */
using System;

namespace SolvaRel.Tasking
{
    public enum GameLoopTaskType
    {
        BeginLoop,
        BeginUpdate,
        EndUpdate,
        BeginDraw,
        EndDraw,
        EndLoop
    }

    [Flags]
    public enum GameLoopTaskTypeFlag
    {
        None        = 0,
        BeginLoop   = 1,
        BeginUpdate = 1 << 1,
        EndUpdate   = 1 << 2,
        BeginDraw   = 1 << 3,
        EndDraw     = 1 << 4,
        EndLoop     = 1 << 5,
        All         = BeginLoop | BeginUpdate | EndUpdate | BeginDraw | EndDraw | EndLoop
    }
}
