/*
 * Describes one map tile by an appearance index, a collision direction and a sprite flip, and
 * gives tiles value equality, so separate instances holding the same three values compare and hash
 * alike.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Physics;

namespace SolvaRel.World {
	public sealed class Tile {
		public static readonly Tile Empty = new Tile();

		public Tile() : this(NoAppearance) {}

		public Tile(short appearance, Direction collision = Direction.None, SpriteEffects flip = SpriteEffects.None) {
			this.Appearance = appearance;
			this.Collision = collision;
			this.Flip = flip;
		}

		public short Appearance { get; set; }
		public Direction Collision { get; set; }
		public SpriteEffects Flip { get; set; }

		public const short NoAppearance = -1;

		public bool HasAppearance {
			// Any negative index counts as no appearance, not only NoAppearance.
			get { return this.Appearance > -1; }
		}

		#region Value Equality

		public override bool Equals(object obj) {
			return this == (obj as Tile);
		}

		public override int GetHashCode() {
			// Packs the three fields into one int, e.g. Appearance 3 with Collision and Flip zero
			// gives 3 << 6 = 192.
			return this.Appearance << 6 | ((byte)this.Collision) << 2 | ((int)this.Flip);
		}

		public static bool operator ==(Tile left, Tile right) {
			if(Object.ReferenceEquals(left, right)) return true;
			// Casting to object makes these null tests compare references instead of calling this
			// operator again.
			if(((object)left)==null || ((object)right)==null) return false;
			return left.Appearance==right.Appearance && left.Collision==right.Collision && left.Flip==right.Flip;
		}

		public static bool operator !=(Tile left, Tile right) {
			return !(left == right);
		}

		public override string ToString() {
			return String.Format("{0}: {1}, {2}, {3}", base.ToString(), this.Appearance.ToString(), this.Collision.ToString(), this.Flip.ToString());
		}

		#endregion
	}
}
