using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Asterovoider
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Asteroid asteroid;
        Waypoint waypoint;
        List<Ship> ships = new List<Ship>();
        bool playerInControl = false;
        /// <summary>
        /// Debounce for Space: set to 1 on a toggle and decays by 0.9 per frame, so another toggle
        /// needs about 22 frames (0.9^22 is about 0.098).
        /// </summary>
        float toggleBleed = 0;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
			Random rand = new Random();

			for (int i = 0; i < 5; i++)
			{
				// Spawns in a 1000 by 1000 square centred on (400, 300), i.e. X in [-100, 899] and
				// Y in [-200, 799].
				ships.Add(new Ship(new Vector2(rand.Next(1000) - 500 + 400, rand.Next(1000) - 500 + 300)));
			}
			asteroid = new Asteroid(new Vector2(400f, 100f));
			waypoint = new Waypoint(new Vector2(400f, 300f));

			foreach (Ship ship in ships)
			{
				ship.nearestAsteroid = asteroid;
				ship.destination = waypoint;
			}
			// The waypoint holds the same list instance, so ships added later are also avoided.
			waypoint.avoid = ships;
			waypoint.nearestAsteroid = asteroid;

			base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {

			spriteBatch = new SpriteBatch(GraphicsDevice);
    	    Ship.Initialize(spriteBatch, Content);
			Asteroid.Initialize(spriteBatch, Content);
			Waypoint.Initialize(spriteBatch, Content);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

			KeyboardState keyboard = Keyboard.GetState();
			if (keyboard.IsKeyDown(Keys.Escape))
			{
				// Only the waypoint network is saved on exit; ship networks start fresh each run.
				waypoint.Save();
				Exit();
			}
			// Runs every frame the key is held, reloading repeatedly.
			if (keyboard.IsKeyDown(Keys.L))
			{
				waypoint.Load();
			}
			toggleBleed *= 0.9f;
			if (keyboard.IsKeyDown(Keys.Space) && toggleBleed < 0.1f)
			{
				toggleBleed = 1f;
				if (playerInControl)
				{
					playerInControl = false;
				}
				else
				{
					playerInControl = true;
				}
				// The local flag and the waypoint's own flag are flipped together; both start
				// false and must stay in step.
				waypoint.ToggleNetworkControl();

			}
			if (playerInControl)
			{
				if (keyboard.IsKeyDown(Keys.Up))
				{
					waypoint.ImpulseY(-1.0f);
				}
				if (keyboard.IsKeyDown(Keys.Down))
				{
					waypoint.ImpulseY(1.0f);
				}
				if (keyboard.IsKeyDown(Keys.Left))
				{
					waypoint.ImpulseX(-1.0f);
				}
				if (keyboard.IsKeyDown(Keys.Right))
				{
					waypoint.ImpulseX(1.0f);
				}
			}
			// Ships move before the waypoint, so they react to its position from the previous
			// frame.
			foreach (Ship ship in ships)
			{
				ship.Update(gameTime);
			}
			waypoint.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

			// Objects are drawn in one batch, so later calls appear on top: ships over the
			// waypoint over the asteroid.
			spriteBatch.Begin();
			asteroid.Draw();
			waypoint.Draw();
			foreach (Ship ship in ships)
			{
				ship.Draw();
			}
			spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
