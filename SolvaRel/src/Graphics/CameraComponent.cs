/*
 * A 2D camera that eases its Position and Rotation toward target values held in shared Wrapper
 * objects, so it sees later changes to them, and then writes a view matrix into its own ViewMatrix
 * wrapper. Update first moves the camera and then rebuilds the matrix, so the matrix always
 * reflects the position and rotation computed in the same frame. The matrix subtracts the camera
 * position, undoes its rotation, scales by Zoom and finally shifts by OffsetPosition, such as the
 * viewport center. The transform methods invert that matrix to map screen points and rectangles
 * back into world space.
 */
using Microsoft.Xna.Framework;
using System;
using SolvaRel.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    public class CameraComponent : UpdateableComponent
    {
        public const float DefaultZoomLevel = 1.0f;
        public const string DefaultName = "Camera";

        private Wrapper<Vector2> targetPosition;
        private Wrapper<float> targetRotation;

        /// <summary>
        /// Sets the values of the shared default wrappers to zero, so cameras built without a
        /// target follow the origin with no rotation.
        /// </summary>
        static CameraComponent()
        {
            Wrapper<Vector2>.Instance.Value.Value = Vector2.Zero;
            Wrapper<float>.Instance.Value.Value = 0.0f;
        }

        private float zoom = DefaultZoomLevel;
        /// <summary>
        /// An infinite speed makes Math.Min pick the full remaining distance, so by default the
        /// camera snaps to the edge of the follow region in one update.
        /// </summary>
        private Vector2 moveSpeed = new Vector2(float.PositiveInfinity);
        /// <summary>
        /// An infinite speed makes every remaining turn smaller than the step, so by default the
        /// rotation snaps to the target.
        /// </summary>
        private float turnSpeed = float.PositiveInfinity;

        /// <summary>
        /// Position and Rotation start at zero, not at the targets, until the first update or a
        /// call to Reset moves them.
        /// </summary>
        public CameraComponent(Wrapper<Vector2> targetPosition, Wrapper<float> targetRotation, Vector2 offsetPosition, float offsetRotation = 0.0f)
        {
            ViewMatrix = new Wrapper<Matrix>(Matrix.Identity);

            TargetPosition = targetPosition;
            TargetRotation = targetRotation;
            OffsetPosition = offsetPosition;
            OffsetRotation = offsetRotation;

            Name = DefaultName;
        }

        public CameraComponent(Wrapper<Vector2> targetPosition, Wrapper<float> targetRotation)
            : this(targetPosition, targetRotation, Vector2.Zero, 0.0f)
        {
        }

        public CameraComponent(Wrapper<Vector2> targetPosition)
            : this(targetPosition, Wrapper<float>.Instance.Value)
        {
        }

        public CameraComponent()
            : this(Wrapper<Vector2>.Instance.Value)
        {
        }

        /// <summary>
        /// The order matters: the view matrix must be built after the camera has moved in this
        /// frame.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            FollowTarget(gameTime);
            UpdateViewMatrix();
        }

        public void UpdateViewMatrix()
        {
            // OffsetRotation only enters the matrix and is never stored in Rotation, so following
            // and resetting ignore it.
            ViewMatrix.Value = CalculateViewMatrix(Position, Rotation + OffsetRotation);
        }

        protected virtual void FollowTarget(GameTime gameTime)
        {
            float totalElapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Skipping frames with no elapsed time also avoids infinity times zero, which would
            // give NaN and spoil Position and Rotation.
            if (totalElapsedSeconds <= 0.0f)
            {
                return;
            }

            FollowTargetPosition(totalElapsedSeconds);
            FollowTargetRotation(totalElapsedSeconds);
        }

        protected virtual void FollowTargetPosition(float totalElapsedSeconds)
        {
            Vector2 speed = MoveSpeed * totalElapsedSeconds;
            // The axes are followed separately, each with its own follow region and speed.
            Position = new Vector2(FollowTargetPositionOnAxis(Position.X, TargetPosition.Value.X, FollowRegion.X, speed.X), FollowTargetPositionOnAxis(Position.Y, TargetPosition.Value.Y, FollowRegion.Y, speed.Y));
        }

        protected static float FollowTargetPositionOnAxis(float positionOnAxis, float targetOnAxis, float followRegionOnAxis, float speedOnAxis)
        {
            float delta = targetOnAxis - positionOnAxis;
            float deltaAbsolute = Math.Abs(delta);
            // Example: position 0, target 10, region 3, speed 5 gives a deltaBound of 7 and a step
            // of 5, so the position becomes 5. On the next frame the bound is 2, so the position
            // becomes 7 and then stays 3 short of the target.
            float deltaBound = deltaAbsolute - Math.Abs(followRegionOnAxis);
            if (deltaBound > 0.0f)
            {
                return positionOnAxis + Math.Sign(delta) * Math.Min(speedOnAxis, deltaBound);
            }
            // Inside the follow region the camera does not move, which gives a dead zone around
            // the target.
            return positionOnAxis;
        }

        protected virtual void FollowTargetRotation(float totalElapsedSeconds)
        {
            float speed = TurnSpeed * totalElapsedSeconds;
            float normalizedRotation = Rotation.NormalizeRadian();
            float normalizedTargetRotation = TargetRotation.Value.NormalizeRadian();

            float delta;
            float deltaAbsolute;
            CalculateTurn(normalizedRotation, normalizedTargetRotation, out delta, out deltaAbsolute);
            // A difference above pi means the other way round is shorter, so the turn is
            // taken the other way round. Example: 0.1 to 6.2 gives 6.1, which becomes about
            // -0.18.
            if (deltaAbsolute > MathHelper.Pi)
            {
                delta -= Math.Sign(delta) * MathHelper.TwoPi;
                deltaAbsolute = MathHelper.TwoPi - deltaAbsolute;
            }

            // When the remaining turn is less than one step, the rotation lands exactly on the
            // normalized target. Otherwise it steps by speed in the direction of delta and is
            // normalized again.
            Rotation = (deltaAbsolute < speed) ? normalizedTargetRotation : (normalizedRotation + Math.Sign(delta) * speed).NormalizeRadian();
        }

        protected static void CalculateTurn(float rotation, float target, out float turn, out float absolute)
        {
            turn = target - rotation;
            absolute = Math.Abs(turn);
        }

        public virtual Matrix CalculateViewMatrix(Vector2 position, float rotation)
        {
            return CalculateViewMatrix(position, rotation, new Vector2(Zoom), OffsetPosition);
        }

        public static Matrix CalculateViewMatrix(Vector2 position, float rotation, Vector2 scale, Vector2 offset)
        {
            // Example with no rotation, position (100,50), zoom 2 and offset (400,240): the world
            // point (100,50) maps to (400,240), and (110,50) maps to (420,240).
            return Matrix.CreateTranslation(new Vector3(-position, 0.0f)) * Matrix.CreateRotationZ(-rotation) * Matrix.CreateScale(new Vector3(scale, 1.0f)) * Matrix.CreateTranslation(new Vector3(offset, 0.0f));
        }

        #region Movement

        public void Reset()
        {
            ResetPosition();
            ResetRotation();
        }

        public void ResetPosition()
        {
            // Jumps straight to the target without easing, whatever MoveSpeed and FollowRegion
            // are.
            Position = (Vector2)TargetPosition;
        }

        public void ResetRotation()
        {
            Rotation = (float)TargetRotation;
        }

        public void OffsetPositionToViewportCenter(Microsoft.Xna.Framework.Graphics.Viewport viewport)
        {
            // Integer division rounds down, so a width of 801 gives an offset of 400.
            OffsetPosition = new Vector2(viewport.Width / 2, viewport.Height / 2);
        }

        #endregion

        #region Zoom

        /// <summary>
        /// The normalized scale skips the gap between -1 and 1. Example: starting from -1.5 (Zoom
        /// 0.667) with an amount of 1 gives -0.5, which crosses -1, so 2 is added to give 1.5.
        /// </summary>
        public void ZoomIn(float amount)
        {
            float zoomBefore = ZoomNormalized;
            float zoomAfter = zoomBefore + amount;
            if (zoomBefore <= -1.0f && zoomAfter > -1.0f)
            {
                zoomAfter += 2.0f;
            }
            ZoomNormalized = zoomAfter;
        }

        /// <summary>
        /// Example: starting from 1.0 with an amount of 0.5 gives 0.5, which crosses 1, so 2 is
        /// taken off to give -1.5, that is Zoom 1/1.5.
        /// </summary>
        public void ZoomOut(float amount)
        {
            float zoomBefore = ZoomNormalized;
            float zoomAfter = zoomBefore - amount;
            if (zoomBefore >= 1.0f && zoomAfter < 1.0f)
            {
                zoomAfter -= 2.0f;
            }
            ZoomNormalized = zoomAfter;
        }

        public void ZoomReset()
        {
            Zoom = DefaultZoomLevel;
        }

        #endregion

        #region Transform

        public Matrix InvertViewMatrix()
        {
            // The inverse maps screen space back to world space.
            return Matrix.Invert((Matrix)ViewMatrix);
        }

        public Vector2 TransformScreenSpacePosition(Vector2 screenSpacePosition)
        {
            return TransformScreenSpacePosition(screenSpacePosition, (Matrix)ViewMatrix);
        }

        public static Vector2 TransformScreenSpacePosition(Vector2 screenSpacePosition, Matrix viewMatrix)
        {
            var inversionMatrix = Matrix.Invert(viewMatrix);
            // With the matrix from the example above, the screen point (420,240) maps back to the
            // world point (110,50).
            return Vector2.Transform(screenSpacePosition, inversionMatrix);
        }

        public Microsoft.Xna.Framework.Rectangle TransformViewport()
        {
            // Uses the game's current viewport.
            return TransformViewport(Game.Instance.Viewport);
        }

        public Microsoft.Xna.Framework.Rectangle TransformViewport(Microsoft.Xna.Framework.Graphics.Viewport viewport)
        {
            return TransformScreenSpaceBounds(viewport.Bounds);
        }

        public Microsoft.Xna.Framework.Rectangle TransformScreenSpaceBounds(Microsoft.Xna.Framework.Rectangle screenSpaceBounds)
        {
            return TransformScreenSpaceBounds(screenSpaceBounds, (Matrix)ViewMatrix);
        }

        public static Microsoft.Xna.Framework.Rectangle TransformScreenSpaceBounds(Microsoft.Xna.Framework.Rectangle screenSpaceBounds, Matrix viewMatrix)
        {
            var inversionMatrix = Matrix.Invert(viewMatrix);
            // All four corners are transformed, because under rotation any corner can become the
            // extreme on either axis.
            Vector2 transformedTopLeft = Vector2.Transform(screenSpaceBounds.TopLeft().ToVector2(), inversionMatrix);
            Vector2 transformedTopRight = Vector2.Transform(screenSpaceBounds.TopRight().ToVector2(), inversionMatrix);
            Vector2 transformedBottomLeft = Vector2.Transform(screenSpaceBounds.BottomLeft().ToVector2(), inversionMatrix);
            Vector2 transformedBottomRight = Vector2.Transform(screenSpaceBounds.BottomRight().ToVector2(), inversionMatrix);

            int boundsX = BoundsCoordinateMinimum(transformedTopLeft.X, transformedTopRight.X, transformedBottomLeft.X, transformedBottomRight.X);
            int boundsY = BoundsCoordinateMinimum(transformedTopLeft.Y, transformedTopRight.Y, transformedBottomLeft.Y, transformedBottomRight.Y);
            int boundsMaxX = BoundsCoordinateMaximum(transformedTopLeft.X, transformedTopRight.X, transformedBottomLeft.X, transformedBottomRight.X);
            int boundsMaxY = BoundsCoordinateMaximum(transformedTopLeft.Y, transformedTopRight.Y, transformedBottomLeft.Y, transformedBottomRight.Y);

            // The result is the axis-aligned rectangle that encloses the rotated screen area in
            // world space.
            return new Microsoft.Xna.Framework.Rectangle(boundsX, boundsY, boundsMaxX - boundsX, boundsMaxY - boundsY);
        }

        private static int BoundsCoordinateMinimum(float x1, float x2, float x3, float x4)
        {
            // Minimums are floored and maximums are ceiled, so the integer rectangle fully covers
            // the area. Example: a range from -3.2 to 7.1 becomes -4 to 8, a width of 12.
            return (int)Math.Min(Math.Min(Math.Floor(x1), Math.Floor(x2)), Math.Min(Math.Floor(x3), Math.Floor(x4)));
        }

        private static int BoundsCoordinateMaximum(float x1, float x2, float x3, float x4)
        {
            return (int)Math.Max(Math.Max(Math.Ceiling(x1), Math.Ceiling(x2)), Math.Max(Math.Ceiling(x3), Math.Ceiling(x4)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Position, Rotation and ViewMatrix are not written to XML, because they are recomputed at
        /// run time.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Vector2 Position { get; protected set; }

        [System.Xml.Serialization.XmlIgnore]
        public float Rotation { get; protected set; }

        public Wrapper<Vector2> TargetPosition
        {
            get { return targetPosition; }
            set
            {
                // A null target is rejected, so the follow code can always read Value.
                Throw.ArgumentNull.IsNull(value, "TargetPosition", string.Empty);
                targetPosition = value;
            }
        }

        public Wrapper<float> TargetRotation
        {
            get { return targetRotation; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "TargetRotation", string.Empty);
                targetRotation = value;
            }
        }

        public Vector2 OffsetPosition { get; set; }

        public float OffsetRotation { get; set; }

        public float Zoom
        {
            get { return zoom; }
            set
            {
                // Zoom must be strictly positive, because ZoomNormalized divides by it.
                Throw.ArgumentOutOfRange.If<float>(value <= 0.0f, "Zoom", value, "Zoom must be positive!");
                zoom = value;
            }
        }

        public float ZoomNormalized
        {
            // Zoom 2 reads as 2, and Zoom 0.5 reads as -2.
            get { return (Zoom >= DefaultZoomLevel) ? Zoom : -(DefaultZoomLevel / Zoom); }
            set
            {
                Throw.ArgumentOutOfRange.If<float>(value.InRangeExclusive(-DefaultZoomLevel, DefaultZoomLevel), "ZoomNormalized", value, "Normalized zoom is undefined within the range (-1.0, 1.0)!");
                // Values of 1 or more are used directly, and values of -1 or less become a
                // negative reciprocal, so -4 gives Zoom 0.25 and -1 gives 1.
                Zoom = (value > -DefaultZoomLevel) ? value : -(DefaultZoomLevel / value);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Wrapper<Matrix> ViewMatrix { get; protected set; }

        public Vector2 MoveSpeed
        {
            get { return moveSpeed; }
            set
            {
                // A zero speed on an axis keeps the camera fixed on that axis.
                Throw.ArgumentOutOfRange.If<Vector2>((value.X < 0.0f) || (value.Y < 0.0f), "MoveSpeed", value, "Move speed must be 0.0 or positive on both axes!");
                moveSpeed = value;
            }
        }

        /// <summary>
        /// It defaults to zero, which means there is no dead zone and the camera heads exactly for
        /// the target.
        /// </summary>
        public Vector2 FollowRegion { get; set; }

        public float TurnSpeed
        {
            get { return turnSpeed; }
            set
            {
                // A zero turn speed means the step is zero, so the rotation stays where it is.
                Throw.ArgumentOutOfRange.If<float>(value < 0.0f, "TurnSpeed", value, "Turn speed must be 0.0 or positive!");
                turnSpeed = value;
            }
        }

        #endregion
    }
}
