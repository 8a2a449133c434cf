/*
 * Spawns, updates, draws and retires pooled effect entities, looked up by name in an
 * EffectDatabase built from the given assets. CreateEffect activates one pooled component for each
 * descriptor in a Chained sequence. Update advances every active effect and returns finished ones
 * to the pool. Clear deactivates all of them and recycles them at once.
 */
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace Overburdened.Components {
    public class EffectsSystem : SolvaRel.Framework.GameComponent {
        private readonly Pool<EffectComponent> effects = new Pool<EffectComponent>(8, null, false);
        private readonly List<EffectComponent> recycle = new List<EffectComponent>();

        public EffectsSystem(AssetProvider assets) {
            EffectDatabase = new EffectDatabase(assets);
            effects.FactoryMethod = () => EffectComponent.CreateEntity(assets);
        }
        public EffectDatabase EffectDatabase { get; private set; }

        public void CreateEffect(Point coordinate, string name, Flip flip = Flip.None) {
            var descriptors = EffectDatabase.IndexingByName;
            EffectDescriptor descriptor = null;
            // Follows Chained names, so an effect with a follow-up spawns both at the same
            // coordinate and flip; a null or unknown name stops the loop, and an unknown first
            // name spawns nothing.
            while(name != null && descriptors.TryGetValue(name, out descriptor)) {
                var effect = effects.Activate();
                effect.Activate(coordinate, descriptor, flip);
                name = descriptor.Chained;
            }
        }

        public override void Update(GameTime gameTime) {
            foreach(var effect in effects) {
                effect.Entity.Update(gameTime);
                if(effect.IsFinished) {
                    // Finished effects are gathered here and recycled after the loop, not while
                    // the pool is being enumerated.
                    recycle.Add(effect);
                }
            }
            foreach(var effect in recycle) {
                effect.Deactivate();
                effects.Recycle(effect);
            }
            recycle.Clear();
        }
        public override void Draw(GameTime gameTime) {
            foreach(var effect in effects) {
                effect.Entity.Draw(gameTime);
            }
        }

        public void Clear() {
            foreach(var effect in effects) {
                effect.Deactivate();
            }
            effects.RecycleAll();
        }
    }
}
