/*
 * Plays named animations from a sprite sheet asset. Update feeds game time to a timer and adds
 * what the timer's Reset returns to the frame counter. A non-looping animation that runs past its
 * last frame either jumps to its Next animation or holds on its last frame. Drawing looks up the
 * current frame's sprite and skips drawing when no animation is selected. SelectAnimation looks
 * the name up in the sheet's AnimationTable, and ChangeTo sets the timer interval and start frame.
 * Assigning a different SpriteSheet clears the selection and stops the timer, so an animation has
 * to be selected again afterwards.
 */
using SolvaRel.Assets;
using SolvaRel.Utility;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SolvaRel.Graphics
{

    public class AnimatedSpriteComponent : SpriteGraphicComponent
    {
        public const string DefaultName = "AnimatedSprite";

        private Asset<SpriteSheet> spriteSheet;
        private SpriteAnimation current;
        /// <summary>
        /// Frame counter that Update advances; for looping animations nothing here bounds it, so it
        /// is passed to the SpriteAnimation indexer as is.
        /// </summary>
        private int frame;

        /// <summary>
        /// Uses Graphics.Instance.Empty as the instance when none is given.
        /// </summary>
        public AnimatedSpriteComponent(Asset<SpriteSheet> spriteSheet = null) :
            this(Graphics.Instance.Empty, spriteSheet) { }

        public AnimatedSpriteComponent(Instance instance, Asset<SpriteSheet> spriteSheet) :
            base(instance)
        {
            this.SpriteSheet = spriteSheet;
            this.Name = DefaultName;
            // On by default, so the hint size covers every frame of the animation rather than only
            // the one showing.
            this.LargestFrameSizesAsHint = true;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the timer already exists when the
        /// SpriteSheet setter above calls Stop.
        /// </summary>
        private TimerComponent timer = new TimerComponent();

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
            frame += timer.Reset();

            // Looping animations skip this block, so their frame counter keeps growing.
            if (Current != null && !Current.Loop)
            {
                if (frame > Current.LastFrameIndex)
                {
                    // A Next whose name is not in the table makes SelectAnimation clear the
                    // selection; with no Next, a frame of 5 and a LastFrameIndex of 3 gives frame
                    // = 3.
                    var next = Current.Next;
                    if (next.HasValue)
                        SelectAnimation(Current.Next.Value);
                    else
                        frame = Current.LastFrameIndex;
                }
            }
        }

        protected internal override void DrawInstance(GameTime gameTime, Instance instance)
        {
            Sprite sprite;
            // No selected animation means nothing is drawn.
            if (ShouldDrawCurrentFrame(instance, out sprite))
                DrawSpriteInstance(SpriteSheet.Value.Texture, sprite, instance);
        }

        protected internal override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
        {
            Sprite sprite;
            if (ShouldDrawCurrentFrame(instance, out sprite))
                DrawSpriteInstanceInScreenSpace(SpriteSheet.Value.Texture, sprite, instance, destination);
        }

        private bool ShouldDrawCurrentFrame(Instance instance, out Sprite sprite)
        {
            if (Current != null)
            {
                sprite = GetCurrentSprite(instance);
                return true;
            }
            sprite = null;
            return false;
        }

        private Sprite GetCurrentSprite(Instance instance)
        {
            // Only looping animations add the instance's FrameOffset, so instances can run out of
            // phase; for example Frame 2 with FrameOffset 3 reads index 5.
            var index = Current.Loop ? (Frame + instance.FrameOffset) : Frame;
            return Current[index];
        }

        public override Size CalculateHintSize()
        {
            // With no animation selected, the hint stays Size.Zero before scaling.
            var size = Size.Zero;

            if (Current != null)
            {
                var texture = SpriteSheet.Value.Texture;
                if (LargestFrameSizesAsHint)
                {
                    foreach (var sprite in Current.Frames)
                        size.ExpandToFit(sprite.CalculateSize(texture));
                }
                else
                {
                    size = GetCurrentSprite(Instance).CalculateSize(texture);
                }
            }

            // The hint is scaled by this component's own Instance.Scale and then clamped back to a
            // Size.
            return (size.ToVector2() * Instance.Scale).ToSizeClamped();
        }

        public SpriteAnimation SelectAnimation(SpriteAnimation.Jump jump)
        {
            return SelectAnimation(jump.Name, jump.Frame);
        }

        /// <summary>
        /// A null or unknown name clears the selection; with a null sheet nothing changes and the
        /// current animation is returned.
        /// </summary>
        public SpriteAnimation SelectAnimation(string name, int frame = 0)
        {
            if (SpriteSheet.NotNull())
            {
                SpriteAnimation animation = null;
                if (name != null)
                    SpriteSheet.Value.AnimationTable.TryGetValue(name, out animation);
                ChangeTo(animation, frame);
            }
            return Current;
        }

        private void ChangeTo(SpriteAnimation animation, int frame)
        {
            // Stores the animation and tests it for null in one step.
            if ((current = animation) != null)
            {
                timer.Interval = Current.FrameTime;
                // Looping animations accept any start frame; for a non-looping one with FrameCount
                // 4, a start frame of 9 becomes LastFrameIndex 3.
                if (Current.Loop || Current.FrameCount > frame)
                    this.frame = frame;
                else
                    this.frame = Current.LastFrameIndex;
            }
            else
            {
                timer.Interval = System.TimeSpan.MaxValue;
                this.frame = 0;
            }
        }

        public bool IsSelected(string name)
        {
            if (Current != null)
            {
                SpriteAnimation animation = null;
                // Compares by reference with the table entry, so a name missing from the table
                // gives false.
                if (SpriteSheet.Value.AnimationTable.TryGetValue(name, out animation))
                    return Current == animation;
            }
            return false;
        }

        public void Start()
        {
            timer.Start();
        }

        public void Pause()
        {
            timer.Pause();
        }

        public void Reset()
        {
            // Leaves the timer running or paused as it was; only the interval and frame are reset.
            timer.Interval = (Current != null) ? Current.FrameTime : TimerComponent.MinInterval;
            frame = 0;
        }

        public void Stop()
        {
            timer.Stop();
            frame = 0;
        }

        public void Restart()
        {
            timer.Restart();
            frame = 0;
        }

        /// <summary>
        /// Sums the durations along the chain of Next jumps, starting at startingFrame in the
        /// current animation; a looping animation is counted once and ends the chain. For A → B at
        /// frame 2 with B looping, the result is A.CalculateDuration(start) +
        /// B.CalculateDuration(2).
        /// </summary>
        public System.TimeSpan CalculateDuration(int startingFrame)
        {
            var animation = Current;
            var time = System.TimeSpan.Zero;

            while (animation != null)
            {
                time += animation.CalculateDuration(startingFrame);

                if (animation.Loop)
                    break;

                var jump = animation.Next;
                if (jump.HasValue)
                {
                    var name = jump.Value.Name;
                    startingFrame = animation.Next.Value.Frame;

                    // A jump with a null name or a name missing from the table ends the sum.
                    if (name == null || !SpriteSheet.Value.AnimationTable.TryGetValue(name, out animation))
                        break;
                }
                else break;
            }

            return time;
        }

        public override bool Updateable
        {
            get { return true; }
        }

        public Asset<SpriteSheet> SpriteSheet
        {
            get { return spriteSheet; }
            set
            {
                // Reassigning the same asset keeps the selection and the timer state.
                if (this.spriteSheet != value)
                {
                    this.spriteSheet = value;
                    this.current = null;
                    this.Stop();
                }
            }
        }

        public SpriteAnimation Current
        {
            get { return current; }
        }

        public bool NoneSelected
        {
            get { return Current == null; }
        }

        public int Frame
        {
            get { return frame; }
        }

        public bool IsStarted
        {
            get { return timer.IsStarted; }
        }

        public bool IsPlayingAnimation
        {
            // True only while the timer is started and an animation is selected.
            get { return IsStarted && !NoneSelected; }
        }

        public bool LargestFrameSizesAsHint { get; set; }

    }
}
