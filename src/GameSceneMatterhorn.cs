/*
 * Runs one gamepad-driven shooting level in which eagles fly across the screen, swoop on six
 * pieces of LanvaVik resting near the bottom and carry them off to the right while the player aims
 * a scope and shoots them. Each update runs CheckPause, then handles the passed or failed result
 * screens, and otherwise runs CheckLevelPassed, HandleInput and MoveObjects in that order. Eagles
 * come from a pool of 200 that ResetGame rebuilds; MoveObjects enables them one by one with
 * `birdsAdded` as the next pool index. The eagle field `hasLanvaVik` holds an index into
 * `vLanvaVik`, or -1, and it links the two lists. Both grabs and shots are tested pixel by pixel
 * against Color arrays that LoadContent copies from the textures.
 */
using System;
using System.Collections.Generic;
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
    public class GameSceneMatterhorn : GameScene
    {
        private List<Vector2> vBulletHoles = new List<Vector2>();
        private List<Vector2> vTargets = new List<Vector2>();
        private List<Vector2> vTargetHits = new List<Vector2>();
        /// <summary>
        /// Holds the eagle pool for the current level. Its order is the spawn order, because
        /// MoveObjects enables `vEagles[birdsAdded]` and then increments the counter.
        /// </summary>
        private List<Eagle> vEagles = new List<Eagle>();
        private List<Splatter> vSplatter = new List<Splatter>();
        /// <summary>
        /// Six pieces built by SetupLanvaVik. An eagle's `hasLanvaVik` refers to a piece by its
        /// index in this list, so the list must not be reordered while eagles hold indexes.
        /// </summary>
        private List<LanvaVik> vLanvaVik = new List<LanvaVik>();
        /// <summary>
        /// Holds the scope offset, kept between minus the screen size and 0 on each axis. The aim
        /// point is the screen size plus this offset, and the scope texture is drawn with its
        /// top-left corner at the offset.
        /// </summary>
        private Vector2 vScope;
        private Texture2D tScope;
        private Texture2D tBackground,
            tBackgroundGym, tBackgroundTailor, tBackgroundDiningRoom, tBackgroundSnowy;
        private Texture2D tBulletHole;
        private Texture2D tTarget;
        private Texture2D tTargetHit;
        private Texture2D tEagle;
        private Texture2D tEagleFlap;
        private Texture2D tEagleShot;
        private Texture2D tEagleDead;
        private Texture2D tEagleLeft;
        private Texture2D tEagleLeftFlap;
        private Texture2D tOSMatterhorn;
        private Texture2D tPause;
        private SpriteFont FontTraktor;
        private Vector2 FontPos;
        /// <summary>
        /// These two count eagles shot this level without and with a piece in their claws.
        /// CalculateScore and the result screen read them, and ClearLevelScores zeroes them.
        /// </summary>
        private int birdsWithoutSpice = 0;
        private int birdsWithSpice = 0;
        /// <summary>
        /// Counts how many pool eagles have been enabled this level. It doubles as the index of the
        /// next eagle to spawn.
        /// </summary>
        private int birdsAdded = 0;
        /// <summary>
        /// Becomes false after a shot and becomes true again only while the trigger is held and X
        /// is up, so each press of X fires once.
        /// </summary>
        private bool fireReleased = true,
            gameInMenu = true;
        /// <summary>
        /// Pixel copies of the textures, one Color per pixel in row-major order. They let
        /// IntersectPixels test alpha without reading the GPU textures each frame.
        /// </summary>
        private Color[] tdTarget;
        private Color[] tdBullet;
        private Color[] tdEagle,
            tdEagleFlap;
        private Color[] tdEagleLeft, tdEagleLeftFlap;
        private Color[] tdLanvaVik;
        private bool usingScope = false;
        private int scopeTimer = 0;
        /// <summary>
        /// `gamePausedNextState` holds the toggled value while Start is held. CheckPause copies it
        /// into `gamePaused` only once Start is released.
        /// </summary>
        private bool gamePaused = false,
            gamePausedNextState = false;
        /// <summary>
        /// Gives the chance, from 0 to 1, that one more eagle is enabled on each update. At 0.01
        /// that is on average one eagle per 100 updates.
        /// </summary>
        private float spawnRate = 0.01f;
        /// <summary>
        /// Sets how many eagles are spawned this level and how many must be cleared to pass. Every
        /// level value is at most 180, which keeps `vEagles[birdsAdded]` inside the pool of 200.
        /// </summary>
        private int eaglesToClear = 20;
        private bool gameLevelPassed = false;
        private bool gameLevelFailed = false;
        private int gameStage = 0;
        private Rectangle screen;
        private Random random;
        private ParticleEngine.BloodParticleSystem blood;
        /// <summary>
        /// Read by SetupEagles. When true, each eagle has about an even chance to start past the
        /// right edge flying left.
        /// </summary>
        private bool canEnterSideRight = false;
        private SoundEffect whistleLong;
        private SoundEffect[] shotFired;
        private SoundEffect[] shotEagle;

        /// <summary>
        /// Creates the blood particle component and registers it in `game.Components`, so it is
        /// updated and drawn by the game's component loop and not by this scene's own Update and
        /// Draw.
        /// </summary>
        public GameSceneMatterhorn(OperationEngine game)
            : base(game)
        {
            random = new Random();
            game.Content.RootDirectory = "Content";

            blood = new ParticleEngine.BloodParticleSystem(this.Game, 2);
            game.Components.Add(blood);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Caches the viewport as `screen`. Spawn positions, clamps, the scope range and the
            // drawing area all use its size, so the content must load before any of them run.
            screen = new Rectangle(game.GraphicsDevice.Viewport.X, game.GraphicsDevice.Viewport.Y, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);

            // Load textures and sounds
            FontTraktor = game.Content.Load<SpriteFont>("Traktor");

            tBackgroundGym = game.Content.Load<Texture2D>("Matterhorn\\backgroundGym");
            tBackgroundTailor = game.Content.Load<Texture2D>("Matterhorn\\backgroundTailor");
            tBackgroundDiningRoom = game.Content.Load<Texture2D>("Matterhorn\\backgroundDiningRoom");
            tBackgroundSnowy = game.Content.Load<Texture2D>("Matterhorn\\backgroundSnowy");

            tScope = game.Content.Load<Texture2D>("scope");

            tBulletHole = game.Content.Load<Texture2D>("BulletHole");

            tTarget = game.Content.Load<Texture2D>("target");

            tEagle = game.Content.Load<Texture2D>("Eagle2");
            tEagleFlap = game.Content.Load<Texture2D>("Eagle2-Flap");
            tEagleShot = game.Content.Load<Texture2D>("Eagle2-Shot");
            tEagleDead = game.Content.Load<Texture2D>("Eagle2-Dead");

            tEagleLeft = game.Content.Load<Texture2D>("Eagle2Left");
            tEagleLeftFlap = game.Content.Load<Texture2D>("Eagle2Left-Flap");

            tTargetHit = game.Content.Load<Texture2D>("targetHit");
            tOSMatterhorn = game.Content.Load<Texture2D>("osMatterhorn");
            tPause = game.Content.Load<Texture2D>("Pause");

            whistleLong = game.Content.Load<SoundEffect>("Global\\whistleLong");

            shotFired = new SoundEffect[4];
            shotEagle = new SoundEffect[4];

            // The same gunshot sound fills all four slots, so the random choice in HandleInput
            // always plays that one sound.
            shotFired[0] = game.Content.Load<SoundEffect>("Global\\gunshot");
            shotFired[1] = game.Content.Load<SoundEffect>("Global\\gunshot");
            shotFired[2] = game.Content.Load<SoundEffect>("Global\\gunshot");
            shotFired[3] = game.Content.Load<SoundEffect>("Global\\gunshot");

            shotEagle[0] = game.Content.Load<SoundEffect>("Global\\shotEagle0");
            shotEagle[1] = game.Content.Load<SoundEffect>("Global\\shotEagle1");
            shotEagle[2] = game.Content.Load<SoundEffect>("Global\\shotEagle2");
            shotEagle[3] = game.Content.Load<SoundEffect>("Global\\shotEagle3");
            
            // Set up collision detection
            tdTarget = new Color[tTarget.Width * tTarget.Height];
            // GetData copies every pixel of a texture into an array that must hold exactly Width
            // times Height entries. IntersectPixels depends on that layout when it computes an
            // index from the rectangle width.
            tTarget.GetData(tdTarget);
            tdBullet = new Color[tBulletHole.Width * tBulletHole.Height];
            tBulletHole.GetData(tdBullet);
            tdEagle = new Color[tEagle.Width * tEagle.Height];
            tEagle.GetData(tdEagle);
            tdEagleFlap = new Color[tEagleFlap.Width * tEagleFlap.Height];
            tEagleFlap.GetData(tdEagleFlap);
            tdEagleLeft = new Color[tEagleLeft.Width * tEagleLeft.Height];
            tEagleLeft.GetData(tdEagleLeft);
            tdEagleLeftFlap = new Color[tEagleLeftFlap.Width * tEagleLeftFlap.Height];
            tEagleLeftFlap.GetData(tdEagleLeftFlap);
            tdLanvaVik = new Color[tOSMatterhorn.Width * tOSMatterhorn.Height];
            tOSMatterhorn.GetData(tdLanvaVik);
            // Setup the origin for the scope
            vScope = new Vector2(-640f, -360f);
            // Set up game
            tBackground = tBackgroundGym;
            // Fills the lists once at load. Start later clears them through ResetGame and builds
            // them again using the first level's settings.
            SetupLanvaVik();
            SetupEagles();
            // Finally
            FontPos = new Vector2(game.Window.ClientBounds.Width / 2, 75f);
        }

        /// <summary>
        /// SetupGameLevel must come before ResetGame, because SetupEagles reads canEnterSideRight
        /// when it decides each eagle's entry side. The result flags and level counters left by a
        /// game that ended are cleared first, so the new game adds nothing for them.
        /// </summary>
        public void Start()
        {
            gameStage = 0;
            gameLevelPassed = false;
            gameLevelFailed = false;
            ClearLevelScores();
            SetupGameLevel(gameStage);
            ResetGame();
        }

        /// <summary>
        /// The result flags block all play: while either flag is set, no input, movement or pass
        /// check runs, and the player must press A to continue. Pause is checked first, so Start is
        /// still read on a result screen.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            CheckPause();

            // On a pass the score has already been added by CheckLevelPassed's ResetGame. The
            // counts are cleared here before the second ResetGame, so CalculateScore adds 0 this
            // time.
            if (gameLevelPassed == true)
            {
                GamePadState pad = GamePad.GetState(game.GamePadPlayerIndex);
                if (pad.IsButtonDown(Buttons.A))
                {
                    gameLevelPassed = false;
                    ClearLevelScores();
                    gameStage++;
                    SetupGameLevel(gameStage);
                    ResetGame();
                }
            }

            if (gameLevelFailed == true)
            {
                GamePadState pad = GamePad.GetState(game.GamePadPlayerIndex);
                if (pad.IsButtonDown(Buttons.A))
                {
                    // `gameTotalLivesLeft` was decremented in MoveObjects when the level failed.
                    // Reaching 0 saves the high score and hands control back to the menu scene.
                    if (game.gameTotalLivesLeft == 0)
                    {
                        game.SaveHighScore();
                        game.sceneMenu.Enabled = true;
                        game.sceneMenu.Visible = true;
                        this.Visible = false;
                        this.Enabled = false;
                    }
                    else
                    {
                        // Retry replays the same `gameStage`. The counts are cleared before
                        // ResetGame, so kills made in the failed level never reach the total
                        // score.
                        gameLevelPassed = false;
                        gameLevelFailed = false;
                        ClearLevelScores();
                        SetupGameLevel(gameStage);
                        ResetGame();
                    }
                }
            }

            // Pass check, input and movement run in this order. A level that passes stops within
            // CheckLevelPassed, but input and movement still run once more in that same update on
            // the freshly reset lists.
            if (!gamePaused && gameLevelPassed == false && gameLevelFailed == false)
            {
                CheckLevelPassed();
                HandleInput();
                MoveObjects();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Toggles the pause on release and not on press, so holding Start flips the state only
        /// once. For example, while unpaused, pressing Start sets the next state to true,
        /// `gamePaused` stays false while the button is held, and it becomes true on the first
        /// update after release.
        /// </summary>
        private void CheckPause()
        {
            GamePadState pad = GamePad.GetState(game.GamePadPlayerIndex);
            if (pad.IsButtonDown(Buttons.Start))
            {
                if (gamePaused == false)
                {
                    gamePausedNextState = true;
                }
                else
                {
                    gamePausedNextState = false;
                }
            }

            if (GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.Start) == false)
            {
                gamePaused = gamePausedNextState;
            }
        }

        /// <summary>
        /// Sets spawn rate, eagle count, entry sides and background for a stage. Stages 1, 3 and 5
        /// set no background and keep the previous stage's one. Values other than 0 to 9 change
        /// nothing, so the previous stage's settings remain.
        /// </summary>
        private void SetupGameLevel(int gameLevel)
        {
            if (gameLevel == 0)
            {
                spawnRate = 0.01f;
                eaglesToClear = 20;
                canEnterSideRight = false;
                tBackground = tBackgroundGym;
            }

            if (gameLevel == 1)
            {
                spawnRate = 0.02f;
                eaglesToClear = 40;
                canEnterSideRight = false;
            }

            if (gameLevel == 2)
            {
                spawnRate = 0.01f;
                eaglesToClear = 40;
                canEnterSideRight = true;
                tBackground = tBackgroundTailor;
            }

            if (gameLevel == 3)
            {
                spawnRate = 0.03f;
                eaglesToClear = 60;
                canEnterSideRight = false;
            }

            if (gameLevel == 4)
            {
                spawnRate = 0.02f;
                eaglesToClear = 40;
                canEnterSideRight = true;
                tBackground = tBackgroundDiningRoom;
            }

            if (gameLevel == 5)
            {
                spawnRate = 0.04f;
                eaglesToClear = 80;
                canEnterSideRight = false;
            }

            if (gameLevel == 6)
            {
                spawnRate = 0.03f;
                eaglesToClear = 60;
                canEnterSideRight = true;
                tBackground = tBackgroundSnowy;
            }

            if (gameLevel == 7)
            {
                spawnRate = 0.05f;
                eaglesToClear = 100;
                canEnterSideRight = false;
                tBackground = tBackgroundSnowy;
            }

            if (gameLevel == 8)
            {
                spawnRate = 0.06f;
                eaglesToClear = 180;
                canEnterSideRight = true;
                tBackground = tBackgroundSnowy;
            }

            // Stage 9 sets its values, then enables the Fiji scene and disables and hides this
            // one. Any updates that follow run in that scene.
            if (gameLevel == 9)
            {
                spawnRate = 0.08f;
                eaglesToClear = 180;
                canEnterSideRight = true;
                tBackground = tBackgroundSnowy;
                game.sceneFiji.Enabled = true;
                game.sceneFiji.Visible = true;
                this.Visible = false;
                this.Enabled = false;
            }
        }

        /// <summary>
        /// Only the per-level kill counts are cleared here. `birdsAdded` is reset by ClearLevel.
        /// </summary>
        private void ClearLevelScores()
        {
            birdsWithSpice = 0;
            birdsWithoutSpice = 0;
        }

        /// <summary>
        /// An eagle counts as cleared once it is dead or has flown right past the right edge. Eagles
        /// that wait or enter past the right edge fly left and are not counted, nor are those never
        /// enabled off-screen left, so passing needs every spawned eagle of the level resolved.
        /// </summary>
        private void CheckLevelPassed()
        {
            if (birdsAdded >= eaglesToClear)
            {
                if (gameLevelFailed == false)
                {
                    // Counts are taken over the whole pool on every update. The test only starts
                    // once every eagle of the level has been spawned.
                    int eaglesCleared = 0;
                    for (int i = 0; i < vEagles.Count; i++)
                    {
                        if (vEagles[i].dead == true)
                        {
                            eaglesCleared++;
                        }
                        else if (vEagles[i].location.X > screen.Width && vEagles[i].flyRight)
                        {
                            eaglesCleared++;
                        }
                    }

                    // On passing, ResetGame runs at once. That adds this level's kills to the
                    // total score and rebuilds the lists, while the counts stay set so the result
                    // screen can show them.
                    if (eaglesCleared >= eaglesToClear && birdsAdded >= eaglesToClear)
                    {
                        gameLevelPassed = true;
                        whistleLong.Play();
                        ResetGame();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here: ClearLevel empties the lists and zeroes `birdsAdded` before
        /// SetupLanvaVik and SetupEagles append, because both only add. CalculateScore reads
        /// whatever counts are set at that moment.
        /// </summary>
        private void ResetGame()
        {
            ClearLevel();
            CalculateScore();
            SetupLanvaVik();
            SetupEagles();
        }

        /// <summary>
        /// Each eagle shot is worth one point, minus half a point for each eagle that was already
        /// carrying a piece, using integer division. For example, 10 plain and 5 carrying gives 15
        /// - 2 = 13 points.
        /// </summary>
        private void CalculateScore()
        {
            game.gameTotalScore = game.gameTotalScore + birdsWithoutSpice + birdsWithSpice;
            game.gameTotalScore = game.gameTotalScore - (birdsWithSpice / 2);
        }

        /// <summary>
        /// Places six pieces side by side on a row 100 pixels above the bottom edge. With a
        /// 1280-wide screen and 50-wide pieces, `xStart` is 640 - 165 = 475, so the pieces sit at x
        /// = 530, 580 and so on up to 780.
        /// </summary>
        private void SetupLanvaVik()
        {
            int xStart = screen.Width / 2 - ((tOSMatterhorn.Width + 5) * 3);
            for (int i = 1; i < 7; i++)
            {
                vLanvaVik.Add(new LanvaVik(xStart + (tOSMatterhorn.Width * i) + 5, screen.Height - 100));
            }
        }

        /// <summary>
        /// Builds 200 eagles each call, whatever the level's `eaglesToClear` is. They start just
        /// outside the view and stay there until MoveObjects enables them.
        /// </summary>
        private void SetupEagles()
        {
            for (int i = 0; i < 200; i++)
            {
                bool flyRight = true;
                float startX = -tEagle.Width;

                if (canEnterSideRight)
                {
                    if (random.NextDouble() > 0.5)
                    {
                        flyRight = false;
                        startX = screen.Width + tEagle.Width;
                    }
                }

                // Random.Next excludes the upper bound, so the top edge is at least 122 and stays
                // below 621 minus the eagle height.
                float startY = random.Next(122, 621 - tEagle.Height);

                vEagles.Add(new Eagle(startX, startY, flyRight));
            }
        }

        /// <summary>
        /// Each loop removes element 0 again and again until the list is empty, because the counter
        /// never moves. The scope goes back to its starting offset, which on a 1280x720 screen aims
        /// at the centre.
        /// </summary>
        private void ClearLevel()
        {
            int eagleCount = 0;
            while (eagleCount < vEagles.Count)
            {
                vEagles.Remove(vEagles[eagleCount]);
            }
            birdsAdded = 0;

            int lanvaVikCount = 0;
            while (lanvaVikCount < vLanvaVik.Count)
            {
                vLanvaVik.Remove(vLanvaVik[lanvaVikCount]);
            }

            int bulletHoleCount = 0;
            while (bulletHoleCount < vBulletHoles.Count)
            {
                vBulletHoles.Remove(vBulletHoles[bulletHoleCount]);
            }
            vScope = new Vector2(-640f, -360f);
        }
        /// <summary>
        /// One step of the simulation: spawn, fly, grab, carry, fall, then the fail check and
        /// splatter ageing. The grab pass reads positions that the movement pass has just written
        /// in this same step.
        /// </summary>
        private void MoveObjects()
        {
            // Add a new eagle?
            if (birdsAdded < eaglesToClear)
            {
                // Only one eagle can spawn per update, so a level needs at least `eaglesToClear`
                // updates before the pass test can start.
                if (random.NextDouble() < spawnRate)
                {
                    vEagles[birdsAdded].enabled = true;
                    birdsAdded++;
                }
            }
            // Check if any LanvaVik is being carried
            bool fallingLanvaVik = false;
            // This is true when at least one piece has no carrier, whether or not that piece is
            // still falling. Right-flying eagles use it to decide whether to dive toward the
            // pieces.
            for (int i = 0; i < vLanvaVik.Count; i++)
            {
                if (IsLanvaVikBeingCarried(i) == -1)
                {
                    fallingLanvaVik = true;
                }
            }
            // Move Eagles
            for (int i = 0; i < vEagles.Count; i++)
            {
                if (vEagles[i].enabled == true)
                {
                    // A carrying eagle moves right by 2 or 3 pixels and climbs by 0 to 2 pixels on
                    // each step. It never turns back, so the piece leaves the screen to the right
                    // unless the eagle is shot.
                    if (vEagles[i].hasLanvaVik != -1)
                    {
                        vEagles[i].location = new Vector2(vEagles[i].location.X + random.Next(2, 4),
                            vEagles[i].location.Y - random.Next(0, 3));
                    }
                    else
                    {
                        if (vEagles[i].alive)
                        {
                            if (vEagles[i].flyRight)
                            {
                                // With no free piece left, eagles cruise right and drift upward.
                                // When a free piece exists, they dive only within 400 pixels left
                                // of the leftmost piece, and the dive stops once y + 2 would reach
                                // 540.
                                if (!fallingLanvaVik)
                                {
                                    vEagles[i].location = new Vector2(vEagles[i].location.X + 2,
                                        vEagles[i].location.Y - random.Next(0, 3));
                                }
                                else
                                {
                                    // `closestLanvaVik` gives the smallest piece x, and carried
                                    // pieces count too. An eagle at x = 100 with the leftmost
                                    // piece at 530 satisfies 100 > 130 and so dives.
                                    if (vEagles[i].location.X > closestLanvaVik() - 400)
                                    {
                                        if (vEagles[i].location.Y + 2f < 540f)
                                        {
                                            vEagles[i].location = new Vector2(vEagles[i].location.X + 2,
                                                vEagles[i].location.Y + random.Next(1, 3));
                                        }
                                        else
                                        {
                                            vEagles[i].location = new Vector2(vEagles[i].location.X + 2,
                                                vEagles[i].location.Y);
                                        }
                                    }
                                    else
                                    {
                                        vEagles[i].location = new Vector2(vEagles[i].location.X + 2,
                                            vEagles[i].location.Y);
                                    }
                                }
                            }
                            else
                            {
                                // Left-flying eagles descend toward the pieces whether or not any
                                // piece is free. Once they are more than 200 pixels left of the
                                // leftmost piece they turn around and join the right-flying logic.
                                if (vEagles[i].location.X > closestLanvaVik() - 200)
                                {
                                    if (vEagles[i].location.Y + 2f < 540f)
                                    {
                                        vEagles[i].location = new Vector2(vEagles[i].location.X - 2,
                                            vEagles[i].location.Y + random.Next(1, 3));
                                    }
                                    else
                                    {
                                        vEagles[i].location = new Vector2(vEagles[i].location.X - 2,
                                            vEagles[i].location.Y);
                                    }
                                }
                                else
                                {
                                    vEagles[i].flyRight = true;
                                }
                            }
                        }
                        else
                        {
                            // A shot eagle falls 4 pixels per step with a sideways jitter of -3 to
                            // 2. It is marked dead and disabled once it nears the floor line at
                            // 100 pixels above the bottom, and from then on it only counts toward
                            // clearing and is drawn as a corpse.
                            if (vEagles[i].location.Y + 2f < screen.Height - 100)
                            {
                                vEagles[i].location = new Vector2(vEagles[i].location.X + random.Next(-3, 3),
                                    vEagles[i].location.Y + 4);
                            }
                            else
                            {
                                vEagles[i].dead = true;
                                vEagles[i].enabled = false;
                            }
                        }
                    }

                    // `flapped` cycles through 0 to 26, which is 27 steps. Values 0 to 12 select
                    // the normal frame and 13 to 26 the flap frame, both in Draw and in
                    // GetEagleTextureData.
                    if (vEagles[i].flapped > 25)
                    {
                        vEagles[i].flapped = 0;
                    }
                    else
                    {
                        vEagles[i].flapped++;
                    }
                }
            }
            // First, work out where the eagles are
            Rectangle recEagle = new Rectangle();
            Rectangle recLanvaVik = new Rectangle();
            // Cycle through each eagle and check for everything
            for (int i = 0; i < vEagles.Count; i++)
            {
                if (vEagles[i].enabled == true)
                {
                    // Set up eagle bounding box
                    recEagle.X = (int)vEagles[i].location.X;
                    recEagle.Y = (int)vEagles[i].location.Y;
                    recEagle.Width = tEagle.Width;
                    recEagle.Height = tEagle.Height;

                    // Then, cycle through each lanvavik
                    for (int j = 0; j < vLanvaVik.Count; j++)
                    {
                        if (IsLanvaVikBeingCarried(j) == -1)
                        {
                            // Set up lanvavik bounding box
                            recLanvaVik.X = (int)vLanvaVik[j].location.X;
                            recLanvaVik.Y = (int)vLanvaVik[j].location.Y;
                            recLanvaVik.Width = tOSMatterhorn.Width;
                            recLanvaVik.Height = tOSMatterhorn.Height;

                            // Now, check if there is a collison
                            if (recLanvaVik.Intersects(recEagle))
                            {
                                // If the Eagle is grabbing this bit of LanvaVik
                                if (vEagles[i].hasLanvaVik == -1 && vEagles[i].alive == true)
                                {
                                    Color[] tdEagle;
                                    tdEagle = GetEagleTextureData(i);
                                    // The pixel data chosen matches the frame being drawn. The
                                    // rectangle still uses the size of `tEagle`, so every eagle
                                    // texture is treated as having that size.
                                    if (IntersectPixels(recEagle, tdEagle, recLanvaVik, tdLanvaVik))
                                    {
                                        vEagles[i].hasLanvaVik = j;
                                        vEagles[i].flyRight = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Move LanvaVik
            for (int i = 0; i < vLanvaVik.Count; i++)
            {
                if (IsLanvaVikBeingCarried(i) != -1)
                {
                    // A carried piece follows its eagle at an offset of 70 pixels right and 70
                    // pixels down. It is snapped there each step rather than moved gradually.
                    vLanvaVik[i].location = new Vector2(vEagles[IsLanvaVikBeingCarried(i)].location.X + 75 - 5,
                        vEagles[IsLanvaVikBeingCarried(i)].location.Y + 75 - 5);
                }
                else
                {
                    // A free piece falls 6 pixels per step until its y reaches the floor line. It
                    // can end up to 5 pixels below that line, for example going from H - 103 to H
                    // - 97.
                    if (vLanvaVik[i].location.Y < screen.Height - 100)
                    {
                        vLanvaVik[i].location = new Vector2(vLanvaVik[i].location.X, vLanvaVik[i].location.Y + 6);
                    }
                }
            }
            // Check if level has failed (all lanvavik off screen)
            int spiceGone = 0;
            for (int i = 0; i < vLanvaVik.Count; i++)
            {
                // A piece counts as gone only once its x is more than one piece width past the
                // right edge. The level fails when every piece is gone, and the life is lost once
                // because MoveObjects stops running after the flag is set.
                if (vLanvaVik[i].location.X - tOSMatterhorn.Width > screen.Width)
                {
                    spiceGone++;
                    if (spiceGone == vLanvaVik.Count)
                    {
                        gameLevelFailed = true;
                        game.gameTotalLivesLeft--;
                    }
                }
            }

            // From the end, so removing one does not skip the next.
            for (int i = vSplatter.Count - 1; i >= 0; i--)
            {
                // A splatter is removed on the update after its duration drops below zero. One
                // starting at 2 goes to 1, then 0, then -1, and is removed on the third update.
                vSplatter[i].duration--;
                if (vSplatter[i].duration < 0)
                {
                    vSplatter.Remove(vSplatter[i]);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first eagle whose `hasLanvaVik` equals the given piece index,
        /// or -1 if none. It scans the whole pool each call, and MoveObjects calls it inside nested
        /// loops.
        /// </summary>
        private int IsLanvaVikBeingCarried(int LanvaVik)
        {
            for (int i = 0; i < vEagles.Count(); i++)
            {
                if (vEagles[i].hasLanvaVik == LanvaVik)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the smallest piece x, truncated to int and capped at `screen.Width`. With no
        /// pieces, or all of them at or past the right edge, the result is `screen.Width`.
        /// </summary>
        private int closestLanvaVik()
        {
            int closest = screen.Width;

            for (int i = 0; i < vLanvaVik.Count(); i++)
            {
                if (vLanvaVik[i].location.X < closest)
                {
                    closest = (int)vLanvaVik[i].location.X;
                }
            }

            return closest;
        }

        /// <summary>
        /// Aiming and firing work only while the right trigger is held. The D-pad moves the offset
        /// 3 pixels per update in each direction, and each shot is tested against targets and then
        /// every eagle, at the aim point shifted by 5 pixels up and left.
        /// </summary>
        private void HandleInput()
        {
            GamePadState gpState = GamePad.GetState(game.GamePadPlayerIndex);
            // Use scope
            if (gpState.IsButtonDown(Buttons.RightTrigger))
            {
                usingScope = true;
                // Move scope
                GamePadState gpState14 = GamePad.GetState(game.GamePadPlayerIndex);
                if (gpState14.IsButtonDown(Buttons.DPadRight))
                {
                    // Offsets are kept between -screen size and 0. The aim is the screen size plus
                    // the offset, so D-pad right increases the offset and D-pad left decreases it.
                    if (vScope.X + 3 <= 0)
                    {
                        vScope.X = vScope.X + 3;
                    }
                }
                GamePadState gpState15 = GamePad.GetState(game.GamePadPlayerIndex);
                if (gpState15.IsButtonDown(Buttons.DPadLeft))
                {
                    if (vScope.X - 3 >= screen.Width * -1)
                    {
                        vScope.X = vScope.X - 3;
                    }
                }
                GamePadState gpState16 = GamePad.GetState(game.GamePadPlayerIndex);
                if (gpState16.IsButtonDown(Buttons.DPadDown))
                {
                    if (vScope.Y + 3 <= 0)
                    {
                        vScope.Y = vScope.Y + 3;
                    }
                }
                GamePadState gpState17 = GamePad.GetState(game.GamePadPlayerIndex);
                if (gpState17.IsButtonDown(Buttons.DPadUp))
                {
                    if (vScope.Y - 3 >= screen.Height * -1)
                    {
                        vScope.Y = vScope.Y - 3;
                    }
                }
                // X pressed?
                GamePadState gpState18 = GamePad.GetState(game.GamePadPlayerIndex);
                // The bullet hole and the bullet rectangle share the same top-left corner, so the
                // drawn hole and the hit area line up. With `vScope` at (-640, -360) on a 1280x720
                // screen, the rectangle starts at (635, 355).
                if (gpState18.IsButtonDown(Buttons.X) && fireReleased)
                {
                    // Add Bullet hole
                    vBulletHoles.Add(new Vector2(screen.Width + vScope.X - 5, screen.Height + vScope.Y - 5));
                    // Play Sound
                    shotFired[random.Next(0, shotFired.Length)].Play();
                    // Set up bullet bounding box
                    Rectangle recBullet = new Rectangle((int)(screen.Width + vScope.X - 5), (int)(screen.Height + vScope.Y - 5), tBulletHole.Width, tBulletHole.Height);
                    // Look for target hit
                    for (int i = 0; i < vTargets.Count; i++)
                    {
                        Rectangle recTarget = new Rectangle((int)vTargets[i].X, (int)vTargets[i].Y, tTarget.Width, tTarget.Height);
                        if (recBullet.Intersects(recTarget))
                        {
                            if (IntersectPixels(recTarget, tdTarget, recBullet, tdBullet))
                            {
                                vTargetHits.Add(new Vector2(recBullet.X - 75, recBullet.Y - 75));
                                vTargets.Remove(vTargets[i]);
                            }
                        }
                    }
                    // Detect Eagle Hit
                    Rectangle recEagle = new Rectangle();
                    // The loop does not stop at the first hit, so one shot can bring down several
                    // overlapping eagles. Only `alive` is tested, not `enabled`.
                    for (int i = 0; i < vEagles.Count; i++)
                    {
                        // Set up eagle bounding box
                        recEagle.X = (int)vEagles[i].location.X;
                        recEagle.Y = (int)vEagles[i].location.Y;
                        recEagle.Width = tEagle.Width;
                        recEagle.Height = tEagle.Height;

                        // Now, check if there is a collison
                        if (recBullet.Intersects(recEagle) && vEagles[i].alive == true)
                        {
                            Color[] tdEagle;
                            tdEagle = GetEagleTextureData(i);
                            if (IntersectPixels(recEagle, tdEagle, recBullet, tdBullet))
                            {
                                // At most two splatters exist at once, and a hit beyond that adds
                                // none. Blood and the hit sound still play for every eagle hit.
                                if (vSplatter.Count < 2)
                                {
                                    vSplatter.Add(new Splatter(recBullet.X - 75, recBullet.Y - 75));
                                }

                                // Shooting a carrier sets `hasLanvaVik` to -1, which releases its
                                // piece. On the next step MoveObjects lets that piece fall again,
                                // and the kill counts toward the half-point penalty.
                                if (vEagles[i].hasLanvaVik != -1)
                                {
                                    vEagles[i].hasLanvaVik = -1;
                                    birdsWithSpice++;
                                }
                                else
                                {
                                    birdsWithoutSpice++;
                                }

                                // Setting `alive` to false hands the eagle to the falling branch
                                // of MoveObjects. It also excludes the eagle from further shots
                                // and grabs.
                                vEagles[i].alive = false;

                                blood.AddParticles(new Vector2((float)recBullet.X, (float)recBullet.Y));
                                shotEagle[random.Next(0, shotEagle.Length)].Play();
                            }
                        }
                    }
                    // Don't keep shooting
                    fireReleased = false;
                }
                else
                {
                    // Releasing X re-arms firing only while the trigger is held. A shot followed
                    // by letting go of both trigger and X leaves firing blocked until the trigger
                    // is held again with X up.
                    GamePadState gpState19 = GamePad.GetState(game.GamePadPlayerIndex);
                    if (!gpState19.IsButtonDown(Buttons.X))
                    {
                        fireReleased = true;
                    }
                }
            }
            else
            {
                // The trigger was read as up a moment earlier, so this branch normally hides the
                // scope.
                GamePadState gpState20 = GamePad.GetState(game.GamePadPlayerIndex);
                if (gpState20.IsButtonDown(Buttons.RightTrigger))
                {
                    scopeTimer++;
                }
                else
                {
                    usingScope = false;
                }
            }
        }

        /// <summary>
        /// Chooses the pixel array using the same direction and `flapped` rule that Draw uses for
        /// the sprite. Collisions are thus tested against the frame the player sees.
        /// </summary>
        private Color[] GetEagleTextureData(int i)
        {
            Color[] tdEagle2;
            if (vEagles[i].flyRight == true)
            {
                if (vEagles[i].flapped < 13)
                {
                    tdEagle2 = this.tdEagle;
                }
                else
                {
                    tdEagle2 = this.tdEagleFlap;
                }
            }
            else
            {
                if (vEagles[i].flapped < 13)
                {
                    tdEagle2 = this.tdEagleLeft;
                }
                else
                {
                    tdEagle2 = this.tdEagleLeftFlap;
                }
            }

            return tdEagle2;
        }

        /// <summary>
        /// Returns true at the first pixel, inside the overlap of the two rectangles, where both
        /// textures have nonzero alpha. With no overlap, top is at least bottom or left at least
        /// right, the loops never run and the result is false. Each array must be row-major with
        /// its rectangle's width.
        /// </summary>
        private static bool IntersectPixels(Rectangle rectangleA, Color[] dataA, Rectangle rectangleB, Color[] dataB)
        {
            int top = Math.Max(rectangleA.Top, rectangleB.Top);
            int bottom = Math.Min(rectangleA.Bottom, rectangleB.Bottom);
            int left = Math.Max(rectangleA.Left, rectangleB.Left);
            int right = Math.Min(rectangleA.Right, rectangleB.Right);

            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    // Converts the screen pixel to an offset inside each texture. For A at (10,10)
                    // with width 4 and pixel (12,12), the index is (12-10) + (12-10)*4 = 10.
                    Color colourA = dataA[(x - rectangleA.Left) + (y - rectangleA.Top) * (rectangleA.Width)];
                    Color colourB = dataB[(x - rectangleB.Left) + (y - rectangleB.Top) * (rectangleB.Width)];

                    if (colourA.A != 0 && colourB.A != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Draws in layers: background, bullet holes, pieces, shot and dead eagles, live eagles,
        /// scope, then any overlay and the HUD. Later layers appear on top, so live eagles cover
        /// fallen ones.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = (SpriteBatch)this.Game.Services.GetService(typeof(SpriteBatch));

            spriteBatch.Draw(tBackground, screen, Color.White);
            foreach (Vector2 v in vBulletHoles)
            {
                spriteBatch.Draw(tBulletHole, v, Color.White);
            }

            foreach (LanvaVik instance in vLanvaVik)
            {
                spriteBatch.Draw(tOSMatterhorn, instance.location, Color.White);
            }

            // Eagles that are not yet enabled are still drawn, but their start positions are fully
            // outside the view.
            foreach (Eagle eagle in vEagles)
            {
                if (eagle.dead == true)
                {
                    spriteBatch.Draw(tEagleDead, eagle.location, Color.White);
                }
                else if (eagle.alive == false)
                {
                    spriteBatch.Draw(tEagleShot, eagle.location, Color.White);
                }
            }
            foreach (Eagle eagle in vEagles)
            {
                if (eagle.alive == true)
                {
                    if (eagle.flyRight == true)
                    {
                        if (eagle.flapped < 13)
                        {
                            spriteBatch.Draw(tEagle, eagle.location, Color.White);
                        }
                        else
                        {
                            spriteBatch.Draw(tEagleFlap, eagle.location, Color.White);
                        }
                    }
                    else
                    {
                        if (eagle.flapped < 13)
                        {
                            spriteBatch.Draw(tEagleLeft, eagle.location, Color.White);
                        }
                        else
                        {
                            spriteBatch.Draw(tEagleLeftFlap, eagle.location, Color.White);
                        }
                    }
                }
            }
            // Scope?
            if (usingScope == true)
            {
                spriteBatch.Draw(tScope, vScope, Color.Black);
            }

            // Game Paused?
            if (gamePaused == true)
            {
                Vector2 FontOrigin = FontTraktor.MeasureString("Paused") / 2;
                Rectangle fullScreen = new Rectangle(0, 0, screen.Width, screen.Height);
                // The pause overlay draws the background again over the whole screen, tinted slate
                // grey, to hide play before the pause image is centred on it.
                spriteBatch.Draw(tBackground, fullScreen, Color.SlateGray);

                Vector2 pausedPosition = new Vector2((float)(screen.Width / 2 - tPause.Width / 2), (float)(screen.Height / 2 - tPause.Height / 2));
                spriteBatch.Draw(tPause, pausedPosition, Color.White);
            }

            // Level has been completed, so show stats before moving to the next level
            if (gameLevelPassed == true)
            {
                // The penalty shown uses the same integer halving as CalculateScore. The score
                // shown already includes this level, because CheckLevelPassed added it before the
                // flag was first drawn.
                string levelStats = String.Format("Score = " + game.gameTotalScore + "\nEagles Stopped = " + (birdsWithoutSpice + birdsWithSpice) + "\nOld Spice Scratched Penalty = " + (birdsWithSpice / 2));
                Vector2 FontOrigin = FontTraktor.MeasureString(levelStats) / 2;
                Rectangle fullScreen = new Rectangle(0, 0, screen.Width, screen.Height);
                spriteBatch.Draw(tBackground, fullScreen, Color.Black);

                Vector2 FontPos = new Vector2(screen.Width / 2, screen.Height / 2);
                spriteBatch.DrawString(FontTraktor, levelStats, FontPos, Color.White, 0f, FontTraktor.MeasureString(levelStats) / 2, 1f, SpriteEffects.None, 0.5f);
            }

            // Level has been failed, try again, or if all lives used, reset the game
            if (gameLevelFailed)
            {
                // The life was already taken in MoveObjects, so the retry count shown is after the
                // loss, and 0 adds the game over and final score lines.
                string stra = "Monumental Fail" + "\n" + game.gameTotalLivesLeft + " Retries Left";
                if (game.gameTotalLivesLeft == 0)
                {
                    stra = stra + "\n\nGame Over" + "\nTotal Score: " + game.gameTotalScore;
                }
                Vector2 FontOrigin = FontTraktor.MeasureString(stra) / 2;
                Rectangle fullScreen = new Rectangle(0, 0, screen.Width, screen.Height);
                spriteBatch.Draw(tBackground, fullScreen, Color.Black);

                Vector2 FontPos = new Vector2(screen.Width / 2, screen.Height / 2);
                spriteBatch.DrawString(FontTraktor, stra, FontPos, Color.White, 0f, FontTraktor.MeasureString(stra) / 2, 1f, SpriteEffects.None, 0.5f);
            }

            if (gamePaused == false && gameLevelPassed == false && gameLevelFailed == false)
            {
                // The HUD shows this level's kill count, centred on `FontPos`, which is half the
                // window width and 75 pixels from the top.
                string str = (birdsWithoutSpice + birdsWithSpice).ToString();
                Vector2 FontOrigin = FontTraktor.MeasureString(str) / 2;
                spriteBatch.DrawString(FontTraktor, str, FontPos, Color.Red, 0f, FontOrigin, 1f, SpriteEffects.None, 0.5f);
            }
        }
    }
}
