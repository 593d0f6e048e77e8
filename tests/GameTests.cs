using System.Collections.Generic;
using System.IO;
using Asterovoider;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's ships, asteroid and waypoint, wired to each other as Game1.Initialize does.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Ships, asteroid and waypoint where Game1 puts them, the ships placed not symmetrically
        /// about the waypoint, so that their summed offset is not zero.
        /// </summary>
        static Waypoint Chase()
        {
            List<Ship> ships = new List<Ship>();
            Asteroid asteroid = new Asteroid(new Vector2(400f, 100f));
            Waypoint waypoint = new Waypoint(new Vector2(400f, 300f));
            foreach (Vector2 location in new[] { new Vector2(150f, -90f), new Vector2(367f, 571f), new Vector2(-60f, 410f), new Vector2(820f, 120f), new Vector2(700f, 650f) })
            {
                Ship ship = new Ship(location);
                ship.nearestAsteroid = asteroid;
                ship.destination = waypoint;
                ships.Add(ship);
            }
            waypoint.avoid = ships;
            waypoint.nearestAsteroid = asteroid;
            return waypoint;
        }

        /// <summary>
        /// Runs frames in Game1.Update's order: the ships, then the waypoint.
        /// </summary>
        static void Frame(Waypoint waypoint, int frames)
        {
            GameTime gameTime = new GameTime();
            for (int i = 0; i < frames; i++)
            {
                foreach (Ship ship in waypoint.avoid)
                {
                    ship.Update(gameTime);
                }
                waypoint.Update(gameTime);
            }
        }

        [Fact]
        public void ShipsCloseInOnTheWaypointWhileItMovesOff()
        {
            Waypoint waypoint = Chase();
            Vector2 start = waypoint.location;
            List<float> startDistances = new List<float>();
            foreach (Ship ship in waypoint.avoid)
            {
                startDistances.Add(Vector2.Distance(ship.location, waypoint.location));
            }

            Frame(waypoint, 500);

            for (int i = 0; i < waypoint.avoid.Count; i++)
            {
                Assert.True(Vector2.Distance(waypoint.avoid[i].location, waypoint.location) < startDistances[i], "ship " + i);
            }
            // Fleeing, it covers a good part of the 500 units that it may; drawn to the ships, it stays near.
            Assert.True(Vector2.Distance(start, waypoint.location) > 200f);
        }

        [Fact]
        public void ThePlayerTakesTheWaypointFromItsNetworkAndHandsItBack()
        {
            Waypoint waypoint = Chase();
            Frame(waypoint, 20);

            waypoint.ToggleNetworkControl();
            Vector2 held = waypoint.location;
            Frame(waypoint, 5);
            Assert.Equal(held, waypoint.location);

            waypoint.ImpulseX(-5f);
            Frame(waypoint, 3);
            Assert.Equal(new Vector2(held.X - 3f, held.Y), waypoint.location);
            // The momentum was capped to (-1, 0): this cancels it and pushes down instead.
            waypoint.ImpulseX(1f);
            waypoint.ImpulseY(0.5f);
            Frame(waypoint, 2);
            Assert.Equal(new Vector2(held.X - 3f, held.Y + 1f), waypoint.location);

            // At rest again, so whatever moves it now is its network.
            waypoint.ImpulseY(-0.5f);
            waypoint.ToggleNetworkControl();
            held = waypoint.location;
            Frame(waypoint, 5);
            Assert.NotEqual(held, waypoint.location);
        }

        [Fact]
        public void AWaypointGoesOnAsBeforeAfterSavingAndLoadingItsNetwork()
        {
            Waypoint saved = Chase();
            Waypoint other = Chase();
            Frame(saved, 50);
            Frame(other, 50);

            File.Delete("neuralNetwork.nnw");
            saved.Save();
            saved.Load();
            Frame(saved, 50);
            Frame(other, 50);

            Assert.Equal(other.location, saved.location);
        }
    }
}
