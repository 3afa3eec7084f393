/*
 * Runs the title menu scene: a looping video plays behind the text, and only a "Press A to Start"
 * prompt is shown until a gamepad presses A. Update polls pads One to Four, binds the first one
 * holding A as the game's controlling pad and calls SetupHighScores. From then on it reads only
 * that pad, moving a four-entry selection on button-down edges and acting on A. Draw renders from
 * the same ControllerSelected and SelectedMenuOption fields that Update writes. Picking an entry
 * hands control to another scene by clearing this scene's Enabled and Visible flags and setting
 * the target scene's.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace OperationLanvaVik
{
    /// <summary>
    /// Menu scene whose per-frame input handling in Update decides both the on-screen menu state
    /// and which scene runs next.
    /// </summary>
    public class GameSceneMenu : GameScene
    {
        /// <summary>
        /// Background clip loaded in LoadContent and replayed by videoPlayer whenever it is found
        /// stopped.
        /// </summary>
        Video video;
        VideoPlayer videoPlayer;

        Texture2D tVideoTexture;

        bool bVideoPlayed;

        /// <summary>
        /// Index of the highlighted entry: 0 start, 1 high scores, 2 help, 3 quit; the navigation
        /// code wraps it so it stays within 0 to 3.
        /// </summary>
        int SelectedMenuOption;

        /// <summary>
        /// Nothing in this class sets it back to false, so once a pad is bound the menu keeps using
        /// it.
        /// </summary>
        bool ControllerSelected; // true once the user presses A, sets which controller is selected

        /// <summary>
        /// Bound pad's state from the previous frame; comparing it with the current state makes
        /// each action fire only on the frame a button goes down, not while it is held.
        /// </summary>
        GamePadState lastGamePadState;

        /// <summary>
        /// Shared by every text line in Draw: X stays at half the window width and Y is reassigned
        /// before each string.
        /// </summary>
        Vector2 FontPos;

        SpriteFont FontTraktor;

        static int? dialogResult = null;

        public GameSceneMenu(OperationEngine game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Font for every menu line and the prompt; Draw measures strings with it to centre
            // them.
            FontTraktor = game.Content.Load<SpriteFont>("Traktor");

            video = game.Content.Load<Video>(@"Game\Scene\Menu\OperationLanvaVik");
            videoPlayer = new VideoPlayer();

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // The player starts out Stopped, so the first Update starts playback; IsLooped then
            // keeps it running, and this check restarts it if it is ever stopped again.
            if (videoPlayer.State == MediaState.Stopped)
            {
                videoPlayer.IsLooped = true;

                videoPlayer.Play(video);
                bVideoPlayed = true;
            }

            // Pads are checked in order One, Two, Three, Four, so if several press A on the same
            // frame the lowest index wins.
            if (!ControllerSelected)
            {
                // 1. Check controller 1 for an A press
                GamePadState gps = GamePad.GetState(PlayerIndex.One);
                if (gps.IsButtonDown(Buttons.A))
                {
                    // flag player 1 as controlling the game
                    ControllerSelected = true;
                    game.GamePadPlayerIndex = PlayerIndex.One;
                    // Capturing the state while A is still down stops this same press from also
                    // counting as a fresh A on the next frame, which would otherwise start the
                    // game at once.
                    lastGamePadState = GamePad.GetState(game.GamePadPlayerIndex);
                    game.SetupHighScores();
                }
                else
                {
                    GamePadState gps2 = GamePad.GetState(PlayerIndex.Two);
                    if (gps2.IsButtonDown(Buttons.A))
                    {
                        // flag player 2 as controlling the game
                        game.GamePadPlayerIndex = PlayerIndex.Two;
                        ControllerSelected = true;
                        lastGamePadState = GamePad.GetState(game.GamePadPlayerIndex);
                        game.SetupHighScores();
                    }
                    else
                    {
                        GamePadState gps3 = GamePad.GetState(PlayerIndex.Three);
                        if (gps3.IsButtonDown(Buttons.A))
                        {
                            // flag player 3 as controlling the game
                            game.GamePadPlayerIndex = PlayerIndex.Three;
                            ControllerSelected = true;
                            lastGamePadState = GamePad.GetState(game.GamePadPlayerIndex);
                            game.SetupHighScores();
                        }
                        else
                        {
                            GamePadState gps4 = GamePad.GetState(PlayerIndex.Four);
                            if (gps4.IsButtonDown(Buttons.A))
                            {
                                // flag player 4 as controlling the game
                                game.GamePadPlayerIndex = PlayerIndex.Four;
                                ControllerSelected = true;
                                lastGamePadState = GamePad.GetState(game.GamePadPlayerIndex);
                                game.SetupHighScores();
                            }
                        }
                    }
                }
            }
            else
            {
                // While the system Guide overlay is open, A presses are ignored so input meant for
                // the overlay does not also drive the menu.
                if (!Guide.IsVisible)
                {
                    GamePadState gps = GamePad.GetState(game.GamePadPlayerIndex);

                    // Edge test: A must be down now and up in the previous frame's state.
                    if (gps.IsButtonDown(Buttons.A) && lastGamePadState.IsButtonUp(Buttons.A))
                    {
                        // start the game
                        if (SelectedMenuOption == 0 && !game.storageSelectionNeeded)
                        {
                            // A new game starts with 3 lives and zero score; this branch runs only
                            // when storageSelectionNeeded is false, otherwise the press does
                            // nothing.
                            game.gameTotalLivesLeft = 3;
                            game.gameTotalScore = 0;

                            // Hides this scene, enables, starts and shows the Matterhorn scene,
                            // then disables this one so its Update stops reading the pad.
                            Visible = false;

                            game.sceneMatterhorn.Enabled = true;
                            game.sceneMatterhorn.Start();
                            game.sceneMatterhorn.Visible = true;

                            Enabled = false;
                        }

                        // show the high scores
                        if (SelectedMenuOption == 1)
                        {
                            // if this is trial, then we need to upsell the game instead
                            if (Guide.IsTrialMode)
                            {
                                // if this player can buy content, show the marketplace
                                if (CanPlayerBuyGame(game.GamePadPlayerIndex))
                                {
                                    // In trial mode the high scores entry opens the marketplace
                                    // for the bound pad instead of showing scores.
                                    Guide.ShowMarketplace(game.GamePadPlayerIndex);
                                }
                                else
                                {
                                    // The message box is opened only when no Guide UI is already
                                    // showing.
                                    if (!Guide.IsVisible)
                                    {
                                        string[] quitMessage = { "OK" };

                                        // Asynchronous call with one "OK" button (index 0);
                                        // CloseMessageBox completes it when the player dismisses
                                        // it.
                                        Guide.BeginShowMessageBox("Please use a Live Account",
                                                                   "Please use a valid XBOX Live account to make this purchase",
                                                                   quitMessage, 0, MessageBoxIcon.Alert,
                                                                   new AsyncCallback(CloseMessageBox), null);
                                    }
                                }
                            }
                            else
                            {
                                // Outside trial mode, high scores open only when no storage
                                // selection is pending; otherwise the press is ignored.
                                if (!game.storageSelectionNeeded)
                                {
                                    Visible = false;
                                    Enabled = false;
                                    game.sceneHighScores.Enabled = true;
                                    game.sceneHighScores.Visible = true;
                                }
                            }
                        }

                        // show instructions
                        if (SelectedMenuOption == 2)
                        {
                            // Same hand-off as for starting a game: hide and disable this scene,
                            // and show and enable the about scene.
                            Visible = false;
                            game.sceneAbout.Visible = true;
                            game.sceneAbout.Enabled = true;
                            Enabled = false;
                        }

                        // quit the game
                        if (SelectedMenuOption == 3)
                        {
                            // Quit entry ends the game.
                            game.Exit();
                        }
                    }
                }

                // if the Guide isn't visible, then process the menu
                if (!Guide.IsVisible)
                {
                    // Go down
                    if (GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.DPadDown) &&
                        (lastGamePadState.IsButtonUp(Buttons.DPadDown)))
                    {
                        // Moving past the last entry wraps to the first: from 3, 3 + 1 = 4 becomes
                        // 0.
                        SelectedMenuOption = SelectedMenuOption + 1;
                        if (SelectedMenuOption == 4)
                        {
                            SelectedMenuOption = 0;
                        }
                    }

                    // go up
                    if ((GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.DPadUp)) &&
                        (lastGamePadState.IsButtonUp(Buttons.DPadUp)))
                    {
                        // Moving above the first entry wraps to the last: from 0, 0 - 1 = -1
                        // becomes 3.
                        SelectedMenuOption = SelectedMenuOption - 1;
                        if (SelectedMenuOption == -1)
                        {
                            SelectedMenuOption = 3;
                        }
                    }

                    // down with a thumb
                    if ((GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.LeftThumbstickDown) &&
                        (lastGamePadState.IsButtonUp(Buttons.LeftThumbstickDown))))
                    {
                        // The thumbstick repeats the D-pad logic independently, so pressing both
                        // down on the same frame moves two entries.
                        SelectedMenuOption = SelectedMenuOption + 1;
                        if (SelectedMenuOption == 4)
                        {
                            SelectedMenuOption = 0;
                        }
                    }

                    // up with a thumb
                    if ((GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.LeftThumbstickUp)) &&
                        (lastGamePadState.IsButtonUp(Buttons.LeftThumbstickUp)))
                    {
                        SelectedMenuOption = SelectedMenuOption - 1;
                        if (SelectedMenuOption == -1)
                        {
                            SelectedMenuOption = 3;
                        }
                    }
                }

                // set the last gamepad state
                lastGamePadState = GamePad.GetState(game.GamePadPlayerIndex);

            }
            // Runs after all menu handling, including frames where no controller is bound yet.
            base.Update(gameTime);
        }

        /// <summary>
        /// Processes messagebos when the game is on trial
        /// </summary>
        /// <param name="result"></param>
        void CloseMessageBox(IAsyncResult result)
        {
            // Completes the async message box; the returned button index is discarded because the
            // box has only "OK".
            Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// Checks to see if the player has privleges to buy game
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        bool CanPlayerBuyGame(PlayerIndex player)
        {
            // Looks up whoever is signed in on the given pad; the entry is null when nobody is
            // signed in there.
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer != null)
            {
                if (gamer.IsSignedInToLive)
                {
                    // Returns true only for a Live-signed-in gamer whose privileges allow content
                    // purchases; every other case falls through to false.
                    return gamer.Privileges.AllowPurchaseContent;
                }
            }

            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws into the shared SpriteBatch from the game services without calling Begin or
            // End, so the batch must already be open when Draw runs.
            SpriteBatch spriteBatch = (SpriteBatch)base.Game.Services.GetService(typeof(SpriteBatch));

            if (videoPlayer != null)
            {
                if (videoPlayer.State != MediaState.Stopped)
                {
                    // The frame texture is refreshed only while the player is not stopped; if
                    // playback stops, the last fetched frame keeps being drawn.
                    tVideoTexture = videoPlayer.GetTexture();
                }
            }

            // Stretches the video to the full client area at layer depth 0.01, below the 0.5 depth
            // used for the text.
            Rectangle screen = new Rectangle(0, 0, game.Window.ClientBounds.Width, game.Window.ClientBounds.Height);
            if (tVideoTexture != null)
            {
                spriteBatch.Draw(tVideoTexture, screen, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.01f);
            }

            // Integer division: for a 1280x720 window this gives X = 640 and Y = 144.
            FontPos.X = game.Window.ClientBounds.Width / 2;
            FontPos.Y = game.Window.ClientBounds.Height / 5;

            #region controller based text

            // if the controller has not been selected
            if (!ControllerSelected)
            {
                // The start prompt is centred on the screen instead of sitting in the first menu
                // row.
                FontPos.Y = game.Window.ClientBounds.Height / 2;

                string text = "Press A to Start";
                // Using half the measured size as the origin centres the string on FontPos.
                Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                spriteBatch.DrawString(FontTraktor, text, FontPos, Color.Black, 0, FontOrigin, 1f, SpriteEffects.None, 0.5f);
            }
            else
            {
                #region selected menu

                // The highlighted entry is drawn black at scale 1.5 and the others PaleVioletRed
                // at 1.0; the same pattern is used for all four rows.
                if (SelectedMenuOption == 0)
                {
                    FontPos.Y = game.Window.ClientBounds.Height / 5;

                    string text = "Start Game";
                    Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                    spriteBatch.DrawString(FontTraktor, text, FontPos, Color.Black, 0, FontOrigin, 1.5f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    FontPos.Y = game.Window.ClientBounds.Height / 5;

                    string text = "Start Game";
                    Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                    spriteBatch.DrawString(FontTraktor, text, FontPos, Color.PaleVioletRed, 0, FontOrigin, 1f, SpriteEffects.None, 0.5f);
                }

                // In trial mode the high scores row reads "High Scores (Buy Game)", matching the
                // marketplace behaviour in Update.
                if (Guide.IsTrialMode == true)
                {
                    // HIGH SCORES
                    if (SelectedMenuOption == 1)
                    {
                        FontPos.Y = game.Window.ClientBounds.Height / 5;
                        // Row positions are multiples of a fifth of the height: at 720 pixels the
                        // four rows sit at 144, 288, 432 and 576.
                        FontPos.Y = FontPos.Y * 2;

                        string text = "High Scores (Buy Game)";
                        Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                        spriteBatch.DrawString(FontTraktor, text, FontPos, Color.Black, 0, FontOrigin, 1.5f, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        FontPos.Y = game.Window.ClientBounds.Height / 5;
                        FontPos.Y = FontPos.Y * 2;

                        string text = "High Scores (Buy Game)";
                        Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                        spriteBatch.DrawString(FontTraktor, text, FontPos, Color.PaleVioletRed, 0, FontOrigin, 1f, SpriteEffects.None, 0.5f);
                    }
                }
                else
                {
                    // HIGH SCORES

                    if (SelectedMenuOption == 1)
                    {
                        FontPos.Y = game.Window.ClientBounds.Height / 5;
                        FontPos.Y = FontPos.Y * 2;

                        string text = "High Scores";
                        Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                        spriteBatch.DrawString(FontTraktor, text, FontPos, Color.Black, 0, FontOrigin, 1.5f, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        FontPos.Y = game.Window.ClientBounds.Height / 5;
                        FontPos.Y = FontPos.Y * 2;

                        string text = "High Scores";
                        Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                        spriteBatch.DrawString(FontTraktor, text, FontPos, Color.PaleVioletRed, 0, FontOrigin, 1f, SpriteEffects.None, 0.5f);
                    }
                }
                

                // INSTRUCTIONS
                if (SelectedMenuOption == 2)
                {
                    FontPos.Y = game.Window.ClientBounds.Height / 5;
                    // Third row, at three fifths of the window height.
                    FontPos.Y = FontPos.Y * 3;

                    string text = "Help";
                    Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                    spriteBatch.DrawString(FontTraktor, text, FontPos, Color.Black, 0, FontOrigin, 1.5f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    FontPos.Y = game.Window.ClientBounds.Height / 5;
                    FontPos.Y = FontPos.Y * 3;

                    string text = "Help";
                    Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                    spriteBatch.DrawString(FontTraktor, text, FontPos, Color.PaleVioletRed, 0, FontOrigin, 1f, SpriteEffects.None, 0.5f);
                }

                // QUIT
                if (SelectedMenuOption == 3)
                {
                    FontPos.Y = game.Window.ClientBounds.Height / 5;
                    // Fourth row, at four fifths of the window height.
                    FontPos.Y = FontPos.Y * 4;

                    string text = "Quit Game";
                    Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                    spriteBatch.DrawString(FontTraktor, text, FontPos, Color.Black, 0, FontOrigin, 1.5f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    FontPos.Y = game.Window.ClientBounds.Height / 5;
                    FontPos.Y = FontPos.Y * 4;

                    string text = "Quit Game";
                    Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                    spriteBatch.DrawString(FontTraktor, text, FontPos, Color.PaleVioletRed, 0, FontOrigin, 1f, SpriteEffects.None, 0.5f);
                }
               #endregion
            }  // controller based text

            #endregion

            // Called after all menu text has been queued into the batch.
            base.Draw(gameTime);
        }


    }
}
