/*
 * Gives map entities pluggable behaviour for when the player moves toward them and when the player
 * reaches them. Each entity gets one InteractionComponent stored under EntityKey, holding two
 * optional delegates. MovementInteraction asks what a move toward the entity should do, and
 * ReachedInteraction runs once the player arrives. The static factories build on each other:
 * CreateEntity makes the bare entity, CreateTriggerEntity adds a map coordinate, and
 * CreateWorldEntity also adds a bordered sprite placed from that coordinate.
 */
using Overburdened.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;

namespace Overburdened.Components
{
    public class InteractionComponent: SolvaRel.Framework.Component
    {
        public delegate InteractionResult MovementInteractionHandler(PlayerComponent player);
        public delegate void ReachedInteractionHandler(PlayerComponent player);

        public const string DefaultName = "Interaction";
        public const string EntityKey = "Interaction";

        /// <summary>
        /// Shared handler that returns None. Passing it differs from passing null, because a null
        /// handler makes MovementInteraction return MoveTowards.
        /// </summary>
        public static readonly MovementInteractionHandler MovementHandlerNone = (PlayerComponent player) => InteractionResult.None;

        public MovementInteractionHandler MovementHandler { get; set; }
        public ReachedInteractionHandler ReachedHandler { get; set; }

        public InteractionComponent(MovementInteractionHandler movementHandler = null,
                                    ReachedInteractionHandler reachedHandler = null)
        {
            Name = DefaultName;
            MovementHandler = movementHandler;
            ReachedHandler = reachedHandler;
        }

        public InteractionResult MovementInteraction(PlayerComponent player)
        {
            // A missing handler defaults to MoveTowards, so a plain entity can be walked onto
            // unless a handler says otherwise.
            return (MovementHandler != null) ? (MovementHandler(player)) : (InteractionResult.MoveTowards);
        }

        public void ReachedInteraction(PlayerComponent player)
        {
            // With no handler, reaching the entity has no effect.
            if (ReachedHandler != null)
            {
                ReachedHandler(player);
            }
        }

        public static Entity CreateEntity(string name,
                                          MovementInteractionHandler movementHandler = null,
                                          ReachedInteractionHandler reachedHandler = null)
        {
            var entity = new Entity { Name = name };
            // The component is keyed by EntityKey, while its Name is set to DefaultName in the
            // constructor.
            entity.AddComponent(EntityKey, new InteractionComponent(movementHandler, reachedHandler));
            return entity;
        }

        public static Entity CreateTriggerEntity(string name,
                                                 MovementInteractionHandler movementHandler,
                                                 ReachedInteractionHandler reachedHandler,
                                                 Point coordinate)
        {
            Entity entity = CreateEntity(name, movementHandler, reachedHandler);
            AddPointComponentToInteractionEntity(entity, coordinate);
            return entity;
        }

        public static Entity CreateWorldEntity(string name,
                                               MovementInteractionHandler movementHandler,
                                               ReachedInteractionHandler reachedHandler,
                                               Point coordinate,
                                               Asset<SpriteSheet> spriteSheet,
                                               Asset<Texture2D> bordersTexture,
                                               string key)
        {
            Entity entity = CreateEntity(name, movementHandler, reachedHandler);
            var pointComponent = AddPointComponentToInteractionEntity(entity, coordinate);
            // The sprite instance is built from the Position of the point component added just
            // above, so that component must exist before the sprite is created.
            var sprite = new BorderedSpriteComponent(spriteSheet, bordersTexture, key, new Instance(pointComponent.Position));
            entity.AddComponent("Sprite", sprite);

            return entity;
        }

        private static PointComponent AddPointComponentToInteractionEntity(Entity entity, Point coordinate)
        {
            var pointComponent = new PointComponent { Point = coordinate };
            // The coordinate is stored under the key "Point", which is separate from the sprite's
            // "Sprite" key.
            entity.AddComponent("Point", pointComponent);
            return pointComponent;
        }
    }
}
