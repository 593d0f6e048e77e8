using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Asterovoider
{
	/// <summary>
	/// Fixed obstacle; its position only feeds the network inputs and is never collided with.
	/// </summary>
	class Asteroid
	{
		public Vector2 location;

		static Texture2D image;
		static SpriteBatch spriteBatch;

		public static void Initialize(SpriteBatch spriteBatch, ContentManager content)
		{
			Asteroid.spriteBatch = spriteBatch;
			image = content.Load<Texture2D>("Asteroid");
		}
			/// <summary>
			/// Position is used as the top-left corner when drawing, not the centre.
			/// </summary>
			public Asteroid(Vector2 location)
		{
			this.location = location;
		}

		/// <summary>
		/// Empty; the asteroid never moves and Game1 never calls this.
		/// </summary>
		public void Update()
		{
		}

		public void Draw()
		{
			Rectangle location = new Rectangle((int)this.location.X, (int)this.location.Y, image.Width, image.Height);
			spriteBatch.Draw(image, location, Color.White);
		}
	}
}
