/*
 * Drives a reusable fading sprite effect. Activate places it, reads timings and a sprite name from
 * an EffectDescriptor and starts the ease-in timer; when ease-in finishes it restarts ease-out,
 * and when that finishes the descriptor is cleared. Update sets the sprite color each frame from
 * the running timer's completion. IsFinished reports that neither timer is running. Activate reads
 * Sprite.Source, so the component must come from CreateEntity, which sets the sprite.
 */
using System;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace Overburdened.Components
{
    public class EffectComponent : UpdateableComponent
    {
        public EffectComponent()
        {
            this.Point = new PointComponent();

            this.Instance = new Instance(this.Point.Position);

            // The handler refers to EaseOutTimer, which is assigned just below; this works because
            // the handler only runs later, when the timer finishes.
            this.EaseInTimer = new TimerComponent
            {
                OnComplete = TimerComponent.AutoComplete.Stop,
                OnFinish = (t) => this.EaseOutTimer.Restart(),
            };

            this.EaseOutTimer = new TimerComponent
            {
                OnComplete = TimerComponent.AutoComplete.Stop,
                OnFinish = (t) => this.Descriptor = null
            };
        }

        public static EffectComponent CreateEntity(AssetProvider assets)
        {
            var creator = new EffectComponent();

            var spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
            creator.Sprite = new SpriteComponent(spriteSheet, "EffectSword", creator.Instance);
            creator.PrepareEntity();
            return creator;
        }

        /// <summary>
        /// Registers the component and its parts under fixed names on a new entity.
        /// </summary>
        private void PrepareEntity()
        {
            var entity = new Entity();
            entity.AddComponent("Point", this.Point);
            entity.AddComponent("EaseOutTimer", this.EaseOutTimer);
            entity.AddComponent("EaseInTimer", this.EaseInTimer);
            entity.AddComponent("Effect", this);
            entity.AddComponent("Sprite", this.Sprite);
        }

        public void Activate(Point coordinate, EffectDescriptor descriptor, Flip flip)
        {
            this.Point.Point = coordinate;
            this.Descriptor = descriptor;
            this.EaseInTimer.Interval = TimeSpan.FromSeconds(descriptor.EaseInSeconds);
            this.EaseOutTimer.Interval = TimeSpan.FromSeconds(descriptor.EaseOutSeconds);
            this.EaseInTimer.Start();
            // Stops any ease-out still running from a previous activation so the fade starts over.
            this.EaseOutTimer.Stop();

            // Keeps the current sprite sheet and only swaps in the descriptor's sprite.
            this.Sprite.Source = new SpriteSheetSource(this.Sprite.Source.SpriteSheet, descriptor.Sprite);

            // Stays transparent until the first Update computes a color.
            this.Instance.Color = Color.Transparent;
            this.Instance.Flip = this.Descriptor.AllowFlip ? flip : Flip.None;
        }

        public override void Update(GameTime gameTime)
        {
            var color = Color.Transparent;

            // Ease-in raises the value from 0 to MaxTransparency and ease-out lowers it back. For
            // example, with MaxTransparency 0.8 and ease-out completion 0.25, the value passed is
            // (1 - 0.25) * 0.8 = 0.6. With no timer running, the sprite is transparent.
            if(this.EaseInTimer.IsStarted)
            {
                color = Color.White.MakeTransparent(this.EaseInTimer.Completion * this.Descriptor.MaxTransparency);
            }
            else if(this.EaseOutTimer.IsStarted)
            {
                color = Color.White.MakeTransparent((1f - this.EaseOutTimer.Completion) * this.Descriptor.MaxTransparency);
            }

            this.Instance.Color = color;
        }

        /// <summary>
        /// Stops both timers and drops the descriptor for an immediate end.
        /// </summary>
        public void Deactivate()
        {
            this.EaseInTimer.Stop();
            this.EaseOutTimer.Stop();
            this.Descriptor = null;
        }

        public PointComponent Point { get; private set; }
        public Instance Instance { get; private set; }
        public TimerComponent EaseInTimer { get; private set; }
        public TimerComponent EaseOutTimer { get; private set; }
        public SpriteComponent Sprite { get; private set; }

        public bool IsFinished
        {
            get { return !this.EaseInTimer.IsStarted && !this.EaseOutTimer.IsStarted; }
        }

        public EffectDescriptor Descriptor { get; private set; }
    }
}
