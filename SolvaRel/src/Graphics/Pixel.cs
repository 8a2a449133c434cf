/*
 * Holds a 1x1 white texture wrapped as an asset, shared through the lazily built Instance and
 * disposed with the resource.
 */
using SolvaRel.Assets;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace SolvaRel.Graphics
{
	public class Pixel : DisposableResource
	{
		/// <summary>
		/// The Lazy calls the parameterless constructor, which reads the graphics service from
		/// Game.Instance, so Instance must not be read before that service is registered.
		/// </summary>
		public static readonly Lazy<Pixel> Instance = new Lazy<Pixel>();

		public readonly Asset<Texture2D> Texture;

		public Pixel()
			: this(Game.Instance.Services.GetService<IGraphicsDeviceService>())
		{
		}

		public Pixel(IGraphicsDeviceService graphicsDeviceService)
		{
			var my = new Texture2D(graphicsDeviceService.GraphicsDevice, 1, 1);
			// White, so drawing it with a tint color yields exactly that color.
			my.SetData(new[] { Color.White });
			this.Texture = Asset.Wrap(my, null);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(!this.Texture.Value.IsDisposed)
				{
					this.Texture.Value.Dispose();
				}
			}
		}
	}
}
