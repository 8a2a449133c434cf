/*
 * A PointComponent that animates one-tile steps. StartToMove records a direction and restarts the
 * timer, but only when no step is running. Update then moves Position from the current tile toward
 * the target tile and, once the timer finishes, commits Point to the target and clears the step.
 * Point stays on the starting tile for the whole animation, which keeps Target fixed.
 */
namespace Overburdened.Components
{
    using SolvaRel.Physics;
    using SolvaRel.Utility;

    using Microsoft.Xna.Framework;

    public class MovementComponent : PointComponent
    {
        public new const string DefaultName = "Movement";

        private const float StepAnimation = 1f;

        public readonly TimerComponent Timer;

        public MovementComponent() : base()
        {
            this.Name = DefaultName;
            this.Timer = new TimerComponent();
        }

        public Direction? Direction
        { get; private set; }

        public bool IsMoving
        { get; private set; }

        /// <summary>
        /// Null when idle. Otherwise it is the neighbouring tile in Direction, computed from Point,
        /// which only changes at the end of a step.
        /// </summary>
        public Point? Target
        {
            get
            {
                if (this.IsMoving && this.Direction.HasValue)
                {
                    return CalculateTarget(this.Point, this.Direction.Value);
                }

                return null;
            }
        }

        public SpriteFlipComponent SpriteFlip
        { get; set; }
        
        public override void Update(GameTime gameTime)
        {
            // The animation runs before the timer advances. On the final frame the Point setter
            // then snaps Position to the centre of the target tile.
            if (this.Timer.IsStarted && this.IsMoving && this.Target.HasValue)
            {
                this.AnimateMovement();
            }
        
            this.Timer.Update(gameTime);
            if (this.Timer.IsFinished)
            {
                if (this.IsMoving)
                {
                    if (this.Target.HasValue)
                    {
                        this.Point = CalculateTarget(this.Point, this.Direction.Value);
                    }
                }
        
                this.IsMoving = false;
                this.Direction = null;
                this.Timer.Stop();
            }
        }
        
        private void AnimateMovement()
        {
            Vector2 from = PointToPosition(this.Point);
            Vector2 to = PointToPosition(this.Target.Value);
            // CubicIn makes the step start slowly and speed up toward the target tile.
            Vector2 position = Vector2.Lerp(from, to, Ease.CubicIn(this.Timer.Completion));
        
            if (this.Direction != null)
            {
                // A hop offset built from BounceIn on the inverse completion. A left or right step
                // raises the sprite. For other directions SpriteFlip must be set, and the side of
                // the offset follows the horizontal target flip.
                float panning = Ease.Linear((1f - Ease.BounceIn(this.Timer.CompletionInverse)));
                switch (this.Direction.Value)
                {
                    case SolvaRel.Physics.Direction.Left:
                    case SolvaRel.Physics.Direction.Right:
                        position.Y -= panning;
                        break;
                    default:
                        // handle springFlip
                        var flip = this.SpriteFlip.TargetFlip;
                        if (flip == SolvaRel.Utility.Flip.Horizontal)
                        {
                            panning *= -1;
                        }

                        position.X -= panning;
                        break;
                }
            }
        
            this.Position.Value = position;
        }
        
        /// <summary>
        /// Calls made while a step is running are ignored, not queued.
        /// </summary>
        public void StartToMove(Direction direction)
        {
            if (!this.IsMoving)
            {
                this.IsMoving = true;
                this.Direction = direction;
                this.Timer.Restart();
            }
        }
        
        /// <summary>
        /// Adds the direction's unit coordinate to the point. For example, stepping right from
        /// (3,4) gives (4,4), assuming Right maps to (1,0).
        /// </summary>
        public static Point CalculateTarget(Point from, Direction towards)
        {
            return MathExtension.Add(from, towards.ToCoordinate());
        }
    
        public override bool Updateable => true;
    }
}
