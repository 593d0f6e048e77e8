using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AI.NeuralNet;

namespace Asterovoider
{
	/// <summary>
	/// Target that the ships chase; it runs its own network trained to move away from the summed
	/// offsets to all ships, unless the player has taken control.
	/// </summary>
	class Waypoint
	{
		public Vector2 location;

		static Texture2D image;
		static SpriteBatch spriteBatch;
		/// <summary>
		/// Loads the shared "Ship" texture and also initializes the network library, so this must
		/// run after a SpriteBatch exists, before Draw.
		/// </summary>
		public static void Initialize(SpriteBatch spriteBatch, ContentManager content)
		{
			Waypoint.spriteBatch = spriteBatch;
			image = content.Load<Texture2D>("Ship");
			AI.NeuralNet.NeuralNetwork.Initialize(spriteBatch, content);
		}


		bool playerInControl = false;
		public List<Ship> avoid;
		public Asteroid nearestAsteroid;
		/// <summary>
		/// Starts with a small push along X so the first frames are not at rest.
		/// </summary>
		Vector2 momentum = new Vector2(0.1f, -0.0f);
		Vector2 lastDistance = new Vector2();

		private NeuralNetwork network;
		/// <summary>
		/// The network has seven named inputs, one hidden layer of six and three outputs; input and
		/// output names must match those used in Update exactly.
		/// </summary>
		public Waypoint(Vector2 location)
		{
			this.location = location;
			network = new NeuralNetwork(0.1f, NeuralAlgorythm.Hyperbolic);
			network.AddInput("Asteroid Proximity X");
			network.AddInput("Asteroid Proximity Y");
			network.AddInput("Destination Proximity X");
			network.AddInput("Destination Proximity Y");
			network.AddInput("Momentum X");
			network.AddInput("Momentum Y");
			network.AddInput("Getting Closer");

			network.AddFeedForwardLayer(6);

			network.AddOutput("X Thrust");
			network.AddOutput("Y Thrust");
			network.AddOutput("Thrust Magnitude");
		}

		public void Save()
		{
			network.SaveNetworkToFile();
		}

		public void Load()
		{
			// Replaces the network with the one read back, so training done so far in this run is
			// discarded.
			network = NeuralNetwork.LoadNetworkFromFile();
		}

		public void Update(GameTime gameTime)
		{
			Vector2 proximityVector = new Vector2();
			Vector2 asteroidVector = new Vector2();
			Vector2 aggresorVector = new Vector2();
			// Offsets to all ships are summed, so ships on opposite sides cancel out; with an
			// empty list every vector stays zero.
			foreach (Ship ship in avoid)
			{
				proximityVector += new Vector2((ship.location.X - location.X), (ship.location.Y - location.Y));
				// The division uses the running sum, so each ship's term depends on the ships
				// before it; a zero sum component gives infinity or NaN.
				asteroidVector += new Vector2((nearestAsteroid.location.X / proximityVector.X), (nearestAsteroid.location.Y / proximityVector.Y));
				aggresorVector += new Vector2((ship.location.X / proximityVector.X), (ship.location.Y / proximityVector.Y));
			}
			int closer = -1;
			// Compares against the previous frame's summed offset; the first frame compares with
			// zero, so closer is always -1 then.
			if (proximityVector.Length() < lastDistance.Length())
			{
				closer = 1;
			}
			lastDistance = proximityVector;
			
			network.GiveInput("Asteroid Proximity X", asteroidVector.X);
			network.GiveInput("Asteroid Proximity Y", asteroidVector.Y);
			network.GiveInput("Destination Proximity X", aggresorVector.X);
			network.GiveInput("Destination Proximity Y", aggresorVector.Y);
			network.GiveInput("Momentum X", momentum.X);
			network.GiveInput("Momentum Y", momentum.Y);
			network.GiveInput("Getting Closer", closer);
			// While the player steers, inputs are still given and training still runs, but the
			// outputs do not move the waypoint.
			if (!playerInControl)
			{
				network.Update();
				momentum.X += network.GetOuput("X Thrust");
				momentum.Y += network.GetOuput("Y Thrust");
				// Scaling by the magnitude output can reverse or shrink the whole momentum, not
				// just the new thrust.
				momentum *= network.GetOuput("Thrust Magnitude");
			}
			// Caps speed at one unit per frame.
			if (momentum.Length() > 1)
			{
				momentum.Normalize();
			}
			location += momentum;

			Vector2 target = new Vector2();
			foreach (Ship ship in avoid)
			{
				target += new Vector2((ship.location.X - location.X), (ship.location.Y - location.Y));
			}

			// Negated so the training target points away from the ships rather than toward them.
			target = -target;
			target.Normalize();
			List<DesiredOutput> desiredOutputs = new List<DesiredOutput>();
			DesiredOutput desiredThrustX = new DesiredOutput();
			DesiredOutput desiredThrustY = new DesiredOutput();
			DesiredOutput desiredThrustMagnitude = new DesiredOutput();
			
			desiredThrustX.DesiredValue = target.X;
			desiredThrustX.OutputName = "X Thrust";
			desiredThrustY.DesiredValue = target.Y;
			desiredThrustY.OutputName = "Y Thrust";
			// Magnitude target is the summed offset length before the move, which can far exceed
			// the range of a TanH output.
			desiredThrustMagnitude.DesiredValue = proximityVector.Length();
			desiredThrustMagnitude.OutputName = "Thrust Magnitude";
			
			desiredOutputs.Add(desiredThrustX);
			desiredOutputs.Add(desiredThrustY);
			desiredOutputs.Add(desiredThrustMagnitude);
			network.FeedBackAbsolute(gameTime, desiredOutputs);
			
		}

		public void ToggleNetworkControl()
		{
			if (playerInControl)
			{
				playerInControl = false;
			}
			else
			{
				playerInControl = true;
				// Clears momentum when the player takes over so only key impulses move the
				// waypoint.
				momentum = Vector2.Zero;
			}
		}
		public void ImpulseX(float thrust)
		{
			momentum.X += thrust;
		}
		public void ImpulseY(float thrust)
		{
			momentum.Y += thrust;
		}

		public void Draw()
		{
			Rectangle location = new Rectangle((int)this.location.X, (int)this.location.Y, image.Width, image.Height);
			if (playerInControl)
			{
				spriteBatch.Draw(image, location, Color.Yellow);
			}
			else
			{
				spriteBatch.Draw(image, location, Color.Red);
			}

			location.Width /= 3;
			location.Height /= 3;
			// Second, one-third sized copy drawn on a tenfold zoomed-out map centred on (400,
			// 300); e.g. X = 900 maps to (900 - 400) / 10 + 400 = 450.
			location.X = (int)((this.location.X - 400f) / 10f + 400);
			location.Y = (int)((this.location.Y - 300f) / 10f + 300);
			if (playerInControl)
			{
				spriteBatch.Draw(image, location, Color.Yellow);
			}
			else
			{
				spriteBatch.Draw(image, location, Color.Red);
			}
		}
	}
}
