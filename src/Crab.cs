using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace OperationLanvaVik
{
    /// <summary>
    /// Same layout as Eagle, with movingRight giving the direction.
    /// </summary>
    class Crab
    {
        /// <summary>
        /// Contains the Crabs position
        /// </summary>
        public Vector2 location = new Vector2();

        /// <summary>
        /// Frame to flap.
        /// </summary>
        public int flapped = 0;

        /// <summary>
        /// Check if dead
        /// </summary>
        public bool dead = false;

        /// <summary>
        /// Should it have LanvaVik?
        /// </summary>
        public int hasLanvaVik = -1;

        /// <summary>
        /// Check if the crab is already at the target
        /// </summary>
        public bool alive = true;

        /// <summary>
        /// Crab will move right
        /// </summary>
        public bool movingRight = true;

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="RightMoving"></param>
        public Crab(float X, float Y, bool RightMoving)
        {
            location.X = X;
            location.Y = Y;
            // Only position and direction come from the caller. The other fields keep their
            // declared starts: frame 0 and hasLanvaVik -1.
            movingRight = RightMoving;
        }
    }
}
