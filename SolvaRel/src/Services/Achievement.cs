#region File Description
//-----------------------------------------------------------------------------
// Achievement.cs
//
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace SolvaRel.Services
{
    /// <summary>
    /// Binds one achievement's fixed descriptor to its mutable status, rejecting pairs whose
    /// reference or counter setup disagree. Unlocking goes through TryUnlock, which acts only while
    /// every time frame the descriptor names is active in the given AchievementSystem. Equality and
    /// hashing are built from the descriptor and status together.
    /// </summary>
    public sealed class Achievement
    {
        public Achievement(AchievementDescriptor descriptor, AchievementStatus status)
        {
            Throw.ArgumentNull.IsNull(descriptor, "descriptor");
            Throw.ArgumentNull.IsNull(status, "status");

            Throw.Argument.If(descriptor.ExternalReference != status.ExternalReference,
                "The external reference of the descriptor and status must match!");

            Throw.Argument.If(descriptor.HasCounter != status.HasCounter,
                "The counter state of the descriptor and status must match!");

            Descriptor = descriptor;
            Status = status;

            // Runs after Status is assigned because the counter check reads
            // this.Status.IsUnlocked.
            if (descriptor.HasCounter && status.HasCounter)
                this.ThrowArgumentOnInvalidCounterSetup(descriptor.ProgressCounter, status.ProgressCounter);
        }

        public Achievement(AchievementDescriptor descriptor)
        {
            Throw.ArgumentNull.IsNull(descriptor, "descriptor");

            Descriptor = descriptor;

            // A fresh status starts locked, with a counter created only when the descriptor has
            // one, so the pair always passes the checks the other constructor enforces.
            var counter = descriptor.HasCounter ? new AchievementStatus.Counter() : null;
            Status = new AchievementStatus(descriptor.ExternalReference, false, counter);
        }

        private void ThrowArgumentOnInvalidCounterSetup(AchievementDescriptor.Counter descriptor, AchievementStatus.Counter status)
        {
            // A counter at or past its maximum is accepted only on an unlocked status; with
            // MaxValue 10 and Value 10 on a locked status, this throws.
            Throw.Argument.If(descriptor.MaxValue <= status.Value && !this.Status.IsUnlocked,
                "Value is greater than or equal to MaxValue, but status is not unlocked!");

            Throw.Argument.If(descriptor.MaxValue <= status.BestValue && !this.Status.IsUnlocked,
                "BestValue is greater than or equal to MaxValue, but status is not unlocked!");
        }

        public const string ElementExternalReference = "ExternalReference";
        public const string ElementProgressCounter = "ProgressCounter";

        public override bool Equals(object obj)
        {
            // The as cast gives null for any non-Achievement, and since this is never null, ==
            // then returns false.
            return this == (obj as Achievement);
        }

        public override int GetHashCode()
        {
            return this.Descriptor.GetHashCode() ^ this.Status.GetHashCode();
        }

        public static bool operator ==(Achievement left, Achievement right)
        {
            if (object.ReferenceEquals(left, right))
                return true;

            // Casting to object keeps these null checks from calling this operator again.
            if ((object)left == null || (object)right == null)
                return false;

            return left.Descriptor == right.Descriptor
                && left.Status == right.Status;
        }

        public static bool operator !=(Achievement left, Achievement right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns true only when this call unlocks the achievement; progress is set only by the
        /// counter path. An already unlocked achievement, or one with an inactive time frame,
        /// returns false with progress false.
        /// </summary>
        internal bool TryUnlock(AchievementSystem system, int increment, out bool progress)
        {
            progress = false;

            if (!this.Status.IsUnlocked && this.IsTimeFrameActive(system))
            {
                if (this.Descriptor.HasCounter)
                {
                    var descriptor = this.Descriptor.ProgressCounter;

                    return this.Status.TryIncrementUnlock(descriptor.MaxValue, descriptor.IsFlag, increment, out progress);
                }
                else
                {
                    // Without a counter the increment is ignored and one call unlocks.
                    this.Status.Unlock();

                    return true;
                }
            }

            return false;
        }

        public bool IsTimeFrameActive(AchievementSystem achievementSystem)
        {
            // A single inactive frame blocks the achievement, while an empty TimeFrames list
            // counts as always active.
            foreach (var timeFrame in this.Descriptor.TimeFrames)
                if (!achievementSystem.IsTimeFrameActive(timeFrame))
                    return false;

            return true;
        }

        public bool ShouldResetOnTimeFrameStop(string timeFrameName)
        {
            // Only locked achievements that opt in and list the stopped frame are reset.
            return !this.Status.IsUnlocked && this.Descriptor.ResetOnTimeFrameStop 
                && this.Descriptor.TimeFrames.Contains(timeFrameName);
        }

        public AchievementDescriptor Descriptor { get; private set; }

        public AchievementStatus Status { get; private set; }
    }
}
