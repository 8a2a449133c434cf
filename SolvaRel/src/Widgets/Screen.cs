using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Framework;

namespace SolvaRel.Widgets
{
	/// <summary>
	/// A state of the <see cref="ScreenManager"/>: it updates <see cref="RootUpdateable"/>, draws
	/// <see cref="RootDrawable"/> and, while on top, passes input to <see cref="RootWidget"/>.
	/// A screen covered by another one is paused, not exited, so it keeps its widgets.
	/// </summary>
	public class Screen : State
	{
		private AssetCache assets;

		public Screen(bool updateable, bool drawable, bool updateUnderlaying, bool drawUnderlaying, bool inputEnabled)
		{
			Updateable = updateable;
			Drawable = drawable;
			UpdateUnderlaying = updateUnderlaying;
			DrawUnderlaying = drawUnderlaying;
			InputEnabled = inputEnabled;
		}

		protected internal override void Update(GameTime gameTime)
		{
			if (Updateable)
			{
				// Only the top screen receives input; input may pop this screen and clear its roots.
				if (InputEnabled && IsActive)
				{
					HandleInput(gameTime);
				}
				if (RootUpdateable != null)
				{
					RootUpdateable.Update(gameTime);
				}
			}
		}

		protected internal override void Draw(GameTime gameTime)
		{
			if (Drawable && RootDrawable != null)
			{
				RootDrawable.Draw(gameTime);
			}
		}

		/// <summary>
		/// Returns true when the input was handled.
		/// </summary>
		protected virtual bool HandleInput(GameTime gameTime)
		{
			return RootWidget != null && RootWidget.HandleInput(gameTime);
		}

		/// <summary>
		/// A covered screen is not exited, unlike a plain <see cref="State"/>.
		/// </summary>
		protected internal override void OnPause()
		{
		}

		protected internal override void OnResume()
		{
			OnUncovered();
		}

		/// <summary>
		/// Called when the screen on top of this one is popped.
		/// </summary>
		protected virtual void OnUncovered()
		{
		}

		/// <summary>
		/// Searches the updateable root, then the drawable root, as Game.Traverse does.
		/// </summary>
		protected internal override Component TraverseComponents<T>(Component.HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
		{
			Component result = null;
			if (RootUpdateable != null)
			{
				result = RootUpdateable.Traverse(traverseFunction, argument, depth);
			}
			if (result == null && RootDrawable != null)
			{
				result = RootDrawable.Traverse(traverseFunction, argument, depth);
			}
			return result;
		}

		/// <summary>
		/// An exited screen drops its widgets, so it releases their assets too; the next entry
		/// loads them afresh.
		/// </summary>
		protected internal override void OnExit()
		{
			base.OnExit();
			DisposeAssets();
		}

		protected internal override void OnRemoved<TKey>(TKey key, MachineBase machine)
		{
			base.OnRemoved(key, machine);
			DisposeAssets();
		}

		private void DisposeAssets()
		{
			if (assets != null)
			{
				assets.Dispose();
				assets = null;
			}
		}

		/// <summary>
		/// The screen's own cache of the game's asset repository, created on first use and released
		/// when the screen exits or is removed.
		/// </summary>
		public AssetProvider Assets
		{
			get
			{
				if (assets == null)
				{
					assets = Game.Instance.AssetRepository.CreateCache();
				}
				return assets;
			}
		}

		public ScreenManager ScreenManager { get { return Machine as ScreenManager; } }

		public Widget RootWidget { get; set; }

		public Component RootDrawable { get; set; }

		public Component RootUpdateable { get; set; }

		public bool Updateable { get; set; }

		public bool Drawable { get; set; }

		/// <summary>
		/// Whether the screen beneath is updated while this one is shown.
		/// </summary>
		public bool UpdateUnderlaying { get; set; }

		/// <summary>
		/// Whether the screen beneath is drawn while this one is shown.
		/// </summary>
		public bool DrawUnderlaying { get; set; }

		public bool InputEnabled { get; set; }
	}
}
