using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleEngine
{
    /// <summary>
    /// Bursts of short-lived sprites. A subclass sets the bounds in InitializeConstants. There is
    /// room for howManyEffects bursts of maxNumParticles at once; a burst that finds no room
    /// starts only the particles that fit. Draw uses the SpriteBatch in the game's Services,
    /// which the game has already begun, so the particles draw in order with the scenes.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        protected float minLifetime, maxLifetime;
        protected float minInitialSpeed, maxInitialSpeed;
        protected float minScale, maxScale;
        protected float minAcceleration, maxAcceleration;
        protected float minRotationSpeed, maxRotationSpeed;
        protected string textureFilename;
        protected SpriteBlendMode spriteBlendMode;
        protected int minNumParticles, maxNumParticles;

        struct Particle
        {
            public Vector2 Position, Velocity, Acceleration;
            public float Age, Lifetime, Scale, Rotation, RotationSpeed;
        }

        static readonly Random random = new Random();
        readonly int howManyEffects;
        Texture2D texture;
        Particle[] particles;
        // The live particles are particles[0] to particles[live - 1].
        int live;

        protected ParticleSystem(Game game, int howManyEffects)
            : base(game)
        {
            this.howManyEffects = howManyEffects;
        }

        protected abstract void InitializeConstants();

        public override void Initialize()
        {
            InitializeConstants();
            particles = new Particle[howManyEffects * maxNumParticles];
            base.Initialize();
        }

        protected override void LoadContent()
        {
            texture = Game.Content.Load<Texture2D>(textureFilename);
            base.LoadContent();
        }

        /// <summary>
        /// Starts between minNumParticles and maxNumParticles particles at where, each flying off
        /// in its own random direction.
        /// </summary>
        public void AddParticles(Vector2 where)
        {
            int count = random.Next(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && live < particles.Length; i++)
            {
                float angle = Between(0f, MathHelper.TwoPi);
                Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                particles[live].Position = where;
                particles[live].Velocity = direction * Between(minInitialSpeed, maxInitialSpeed);
                particles[live].Acceleration = direction * Between(minAcceleration, maxAcceleration);
                particles[live].Age = 0f;
                particles[live].Lifetime = Between(minLifetime, maxLifetime);
                particles[live].Scale = Between(minScale, maxScale);
                particles[live].Rotation = Between(0f, MathHelper.TwoPi);
                particles[live].RotationSpeed = Between(minRotationSpeed, maxRotationSpeed);
                live++;
            }
        }

        /// <summary>
        /// Ages and moves every live particle; one past its lifetime is freed by moving the last
        /// live particle into its place.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            int i = 0;
            while (i < live)
            {
                particles[i].Age += seconds;
                if (particles[i].Age >= particles[i].Lifetime)
                {
                    live--;
                    particles[i] = particles[live];
                }
                else
                {
                    particles[i].Velocity += particles[i].Acceleration * seconds;
                    particles[i].Position += particles[i].Velocity * seconds;
                    particles[i].Rotation += particles[i].RotationSpeed * seconds;
                    i++;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            for (int i = 0; i < live; i++)
            {
                spriteBatch.Draw(texture, particles[i].Position, null, Color.White, particles[i].Rotation,
                                 origin, particles[i].Scale, SpriteEffects.None, 0f);
            }
            base.Draw(gameTime);
        }

        static float Between(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}
