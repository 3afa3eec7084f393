using System.Linq;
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
    /// Splash screen and intro video scene
    /// </summary>
    public class GameSceneSplash : GameScene
    {
        //Video for the splash screen
        Video video;
        /// <summary>
        /// Created in LoadContent and disposed in LoadingComplete.
        /// </summary>
        VideoPlayer videoPlayer;
        Texture2D tVideoTexture;
        bool bVideoPlayed = false;

        /// <summary>
        /// Constructor to pass game object.
        /// </summary>
        /// <param name="game"></param>
        public GameSceneSplash(OperationEngine game)
            : base(game)
        {
        }

        /// <summary>
        /// Initialize not needed at the moment.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Load Content for the splash screen.
        /// </summary>
        protected override void LoadContent()
        {
            //Load Video for the splash screen from content folder
            video = game.Content.Load<Video>(@"Game\Scene\Splash\QuariTraPresents");
            //Create new VideoPlayer
            videoPlayer = new VideoPlayer();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world, 
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            //Check State of Video
            if (videoPlayer.State == MediaState.Stopped)
            {
                // State is Stopped both before the first play and after the video ends.
                // bVideoPlayed tells the two apart, so the second Stopped hands over to the menu.
                if (!bVideoPlayed)
                {
                    //If video didnt play, play now.
                    videoPlayer.IsLooped = false;
                    videoPlayer.Play(video);
                    bVideoPlayed = true;
                }
                else
                {
                    //Loading Stuff
                    LoadingComplete();
                }
            }

            //Some keyboad and gamepad events to stop the video which counts as finishing the loading
            GamePadState gamepad = GamePad.GetState(PlayerIndex.One);
            // Pressing A on any of the four pads, or Escape, ends the intro early, the same as the
            // video finishing.
            if (gamepad.Buttons.A == ButtonState.Pressed)
            {
                LoadingComplete();
            }

            GamePadState gamepad1 = GamePad.GetState(PlayerIndex.Two);
            if (gamepad1.Buttons.A == ButtonState.Pressed)
            {
                LoadingComplete();
            }

            GamePadState gamepad2 = GamePad.GetState(PlayerIndex.Three);
            if (gamepad2.Buttons.A == ButtonState.Pressed)
            {
                LoadingComplete();
            }

            if (GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed)
            {
                LoadingComplete();
            }

            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                LoadingComplete();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the splash video
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Get some services
            SpriteBatch spriteBatch = (SpriteBatch)Game.Services.GetService
                (typeof(SpriteBatch));

            //Set video texture
            if (videoPlayer != null && videoPlayer.State != MediaState.Stopped)
            {
                // A new frame is fetched only while playing, so after stopping, the last fetched
                // frame stays in tVideoTexture.
                tVideoTexture = videoPlayer.GetTexture();
            }

            //Scale to Game Window
            Rectangle FullscreenRectangle = new Rectangle(0, 0, game.Window.ClientBounds.Width,
                       game.Window.ClientBounds.Height);

            //Draw Video Texture
            if (tVideoTexture != null)
            {
                // Stretched to fill the window client area, whatever the video's own size.
                spriteBatch.Draw(tVideoTexture, FullscreenRectangle, null, Color.White, 0.0f,
                                 Vector2.Zero, SpriteEffects.None, 0.01f);
            }


            base.Draw(gameTime);
        }

        /// <summary>
        /// Loading complete stop intro video and enable the menu.
        /// </summary>
        private void LoadingComplete()
        {
            // Update can call this more than once in a frame (the video ends while A is held, or A
            // and Escape come together). Enabled is cleared by the first call, so only that one
            // stops and disposes the player, and no later frame runs this scene to reach it.
            if (!Enabled)
            {
                return;
            }
            videoPlayer.Stop();
            Visible = false;
            Enabled = false;
            game.sceneMenu.Visible = true;
            game.sceneMenu.Enabled = true;
            videoPlayer.Dispose();
        }
    }
}
