using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleEngine
{
    /// <summary>
    /// BloodParticleSystem makes for a neat effect when the player gets hit by a hostie.
    /// </summary>
    public class BloodParticleSystem : ParticleSystem
    {
        public BloodParticleSystem(Game game, int howManyEffects) : 
            base(game, howManyEffects) { }

        protected override void InitializeConstants()
        {
            // all particles live for 0.5 to 0.8 seconds
            minLifetime = 0.5f;
            // Lifetime is picked between these bounds for each particle.
            maxLifetime = 0.8f;

            // randomize the speeds.
            minInitialSpeed = 100.0f;
            maxInitialSpeed = 200.0f;

            // randomize the scale of the particles. 
            minScale = 0.01f;
            maxScale = 0.04f;

            // particles are not accelerated.
            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            // Rotation speed of the particles is also randomized.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // load the particle texture
            textureFilename = "bloodTrans";

            // draw with alpha blending
            spriteBlendMode = SpriteBlendMode.AlphaBlend;

            // let each effect kick out from 40 - 80 particles.
            minNumParticles = 40;
            // Each triggered effect spawns between 40 and 80 particles.
            maxNumParticles = 80;

            // Components with a higher DrawOrder draw later, so the splatter draws after
            // components with a lower value.
            DrawOrder = 200;
        }
    }
}
