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
    /// Holds one eagle's state in public fields and has no behaviour of its own.
    /// </summary>
    class Eagle 
    {
        /// <summary>
        /// Contains the Eagles position
        /// </summary>
        public Vector2 location = new Vector2();

        /// <summary>
        /// Frame to flap.
        /// </summary>
        public int flapped = 0;

        /// <summary>
        /// dead and alive are separate flags; a new eagle is alive and not dead.
        /// </summary>
        public bool dead = false;

        /// <summary>
        /// Flag if the eagle enemy is exlcusive to the sceenBirdInterceptor
        /// </summary>
        public bool enabled = false;

        /// <summary>
        /// Should it have LanvaVik? -1 = No, 0 = Default, 1 = Yes
        /// </summary>
        public int hasLanvaVik = -1;

        /// <summary>
        /// Check if the eagle is already at the target
        /// </summary>
        public bool alive = true;

        /// <summary>
        /// Eagle will fly right
        /// </summary>
        public bool flyRight = true;

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="RightFlying"></param>
        public Eagle(float X, float Y, bool RightFlying)
        {
            location.X = X;
            location.Y = Y;
            // Only position and direction come from the caller. The other fields keep their
            // declared starts: frame 0, not enabled, and hasLanvaVik -1.
            flyRight = RightFlying;
        }
    }
}
