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
	/// Chaser steered by its own network, trained each frame to head straight at the waypoint.
	/// </summary>
	class Ship
	{
		public Vector2 location;// ship location

		static Texture2D image;
		static SpriteBatch spriteBatch;
		/// <summary>
		/// Same setup as Waypoint.Initialize; both load "Ship" and reinitialize the network
		/// library.
		/// </summary>
		public static void Initialize(SpriteBatch spriteBatch, ContentManager content)
		{
			Ship.spriteBatch = spriteBatch;
			image = content.Load<Texture2D>("Ship");
			AI.NeuralNet.NeuralNetwork.Initialize(spriteBatch, content);
		}

		public Waypoint destination;
		public Asteroid nearestAsteroid;
		Vector2 momentum = new Vector2(0.1f, -0.0f);
		Vector2 lastDistance = new Vector2();

		private NeuralNetwork network;
		public Ship(Vector2 location)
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
			network = NeuralNetwork.LoadNetworkFromFile();
		}

		public void Update(GameTime gameTime)
		{
			// Offset from this ship to the waypoint; a zero X or Y component makes the divisions
			// below infinite or NaN.
			Vector2 proximityVector = new Vector2((destination.location.X - location.X), (destination.location.Y - location.Y));
			Vector2 asteroidVector = new Vector2((nearestAsteroid.location.X / proximityVector.X), (nearestAsteroid.location.Y / proximityVector.Y));
			Vector2 destinationVector = new Vector2((destination.location.X / proximityVector.X), (destination.location.Y / proximityVector.Y));
			int closer = -1;
			// On the first frame lastDistance is zero, so closer starts at -1.
			if (proximityVector.Length() < lastDistance.Length())
			{
				closer = 1;
			}
			lastDistance = proximityVector;
			
			network.GiveInput("Asteroid Proximity X", asteroidVector.X);
			network.GiveInput("Asteroid Proximity Y", asteroidVector.Y);
			network.GiveInput("Destination Proximity X", destinationVector.X);
			network.GiveInput("Destination Proximity Y", destinationVector.Y);
			network.GiveInput("Momentum X", momentum.X);
			network.GiveInput("Momentum Y", momentum.Y);
			network.GiveInput("Getting Closer", closer);
			network.Update();
			momentum.X += network.GetOuput("X Thrust");
			momentum.Y += network.GetOuput("Y Thrust");
			momentum *= network.GetOuput("Thrust Magnitude");
			// Speed is capped at one unit per frame after the magnitude output scales it.
			if (momentum.Length() > 1)
			{
				momentum.Normalize();
			}
			location += momentum ;

			// Training target is the unit direction to the waypoint measured after the move; if
			// the ship sits exactly on it, Normalize yields NaN.
			Vector2 target = new Vector2((destination.location.X - location.X), (destination.location.Y - location.Y));
			target.Normalize();
			List<DesiredOutput> desiredOutputs = new List<DesiredOutput>();
			DesiredOutput desiredThrustX = new DesiredOutput();
			DesiredOutput desiredThrustY = new DesiredOutput();
			DesiredOutput desiredThrustMagnitude = new DesiredOutput();
			
			desiredThrustX.DesiredValue = target.X;
			desiredThrustX.OutputName = "X Thrust";
			desiredThrustY.DesiredValue = target.Y;
			desiredThrustY.OutputName = "Y Thrust";
			// Magnitude target is the distance before the move, so it grows with distance and is
			// not bounded by TanH.
			desiredThrustMagnitude.DesiredValue = proximityVector.Length();
			desiredThrustMagnitude.OutputName = "Thrust Magnitude";
			
			desiredOutputs.Add(desiredThrustX);
			desiredOutputs.Add(desiredThrustY);
			desiredOutputs.Add(desiredThrustMagnitude);
			network.FeedBackAbsolute(gameTime, desiredOutputs);
		}

		public void Draw()
		{
			Rectangle location = new Rectangle((int)this.location.X, (int)this.location.Y, image.Width, image.Height);
			spriteBatch.Draw(image, location, Color.White);
			

			location.Width /= 3;
			location.Height /= 3;
			// Same one-tenth minimap mapping as the waypoint, centred on (400, 300).
			location.X = (int)((this.location.X - 400f) / 10f + 400);
			location.Y = (int)((this.location.Y - 300f) / 10f + 300);
			spriteBatch.Draw(image, location, Color.White);
		}
	}
}
