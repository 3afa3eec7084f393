using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace OperationLanvaVik
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    /// 
    public class OperationEngine : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        public PlayerIndex GamePadPlayerIndex;

        public GameSceneSplash sceneSplash;
        public GameSceneMenu sceneMenu;
        public GameSceneMatterhorn sceneMatterhorn;
        public GameSceneFiji sceneFiji;
        public GameSceneAbout sceneAbout;
        public GameSceneHighScores sceneHighScores;

        GamerServicesComponent gsc;

        public int gameTotalScore;
        public int gameTotalLivesLeft = 3;

        public GameHighScoresIO highScores;

        private StorageDevice storage;
        IAsyncResult result;
        object stateobj;
        public bool storageSelectionNeeded = false;

        /// <summary>
        /// Owns every scene as a component. Scenes hand over to each other by toggling each other's
        /// Visible and Enabled flags.
        /// </summary>
        public OperationEngine()
        {
            graphics = new GraphicsDeviceManager(this);
            // Scene layouts that read the window client bounds depend on this 1280x720 back
            // buffer.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            // Guide and Gamer.SignedInGamers, used below, depend on gamer services running, which
            // this component provides.
            gsc = new GamerServicesComponent(this);
            Components.Add(gsc);

            //This is the Intro Video Scene
            sceneSplash = new GameSceneSplash(this);
            Components.Add(sceneSplash);
            //This is the Main Menu Scene
            sceneMenu = new GameSceneMenu(this);
            Components.Add(sceneMenu);
            //This is the first level scene that is actually a game-screen
            sceneMatterhorn = new GameSceneMatterhorn(this);
            Components.Add(sceneMatterhorn);
            //This is the second level game scene/screen
            sceneFiji = new GameSceneFiji(this);
            Components.Add(sceneFiji);
            //This is the about scene with some basic text
            sceneAbout = new GameSceneAbout(this);
            Components.Add(sceneAbout);
            //This is the list of high scores.
            sceneHighScores = new GameSceneHighScores(this);
            this.Components.Add(sceneHighScores);
 
            // Set visibility and update of the new scene
            this.sceneSplash.Visible = true;
            this.sceneSplash.Enabled = true;
        }


        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Opens the storage device picker without blocking. The choice arrives later in
        /// GetStorageDevice.
        /// </summary>
        public void SetupHighScores()
        {
            stateobj = "Get Storage Device";
            Guide.BeginShowStorageDeviceSelector(new AsyncCallback(GetStorageDevice), stateobj);
        }

        /// <summary>
        /// Runs when the picker closes. A cancelled choice or a disconnected device sets
        /// storageSelectionNeeded, so Update opens the picker again.
        /// </summary>
        public void GetStorageDevice(IAsyncResult result)
        {
            storage = Guide.EndShowStorageDeviceSelector(result);
            if (storage != null && storage.IsConnected)
            {
                highScores = new GameHighScoresIO(this, storage);
            }
            else
            {
                // If no StorageDevice was selected, we try again later
                storageSelectionNeeded = true;
            }
        }

        /// <summary>
        /// Records gameTotalScore under the gamertag signed in at GamePadPlayerIndex, or under "Not
        /// Signed In". While no device is ready, this only starts device selection and does not
        /// store the score.
        /// </summary>
        public void SaveHighScore()
        {
            if (highScores != null)
            {
                string GamerTag;
                // The indexer gives null when no profile is signed in at that index.
                SignedInGamer g = Gamer.SignedInGamers[GamePadPlayerIndex];

                if (g != null)
                {
                    GamerTag = g.Gamertag;
                    highScores.SaveHighScore(gameTotalScore, GamerTag);
                }
                else
                {
                    highScores.SaveHighScore(gameTotalScore, "Not Signed In");
                }
                
            }
            else
            {
                SetupHighScores();
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Scenes fetch this SpriteBatch from Services when they draw, so it is registered
            // here.
            Services.AddService(typeof(SpriteBatch), this.spriteBatch);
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
            base.Update(gameTime);

            // The picker cannot open while the Guide is showing, so the retry waits until it
            // closes. The flag is cleared first so each failed attempt opens the picker only once.
            if (storageSelectionNeeded && !Guide.IsVisible)
            {
                storageSelectionNeeded = false;
                stateobj="Get Storage Device";
                Guide.BeginShowStorageDeviceSelector(
                GamePadPlayerIndex, new AsyncCallback(GetStorageDevice), stateobj);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            //Begin Spritebatch Drawing
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            GraphicsDevice.Clear(Color.CornflowerBlue);

            // Every scene draws inside this Begin/End pair, so scenes call spriteBatch.Draw
            // without their own Begin.
            base.Draw(gameTime);

            spriteBatch.End();
            
        }
    }
}
