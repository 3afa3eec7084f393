/*
 * Runs one level scene in which crabs spawn at a screen edge and walk across a band near y 500 to
 * 640, picking up LanvaVik items on pixel-accurate overlap and carrying them off, while the player
 * aims a scope with the left stick and fires with the right trigger. Update handles pause first,
 * then either waits for A on a pass or fail screen, or runs the fail check, pass check, input and
 * movement in that order. Kill counts stay in two fields until a pass or retry adds them to the
 * game's total score through CalculateScore. Draw reads the same lists and flags to render the
 * field and whichever overlay the flags select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace OperationLanvaVik
{
    public class GameSceneFiji : GameScene
    {
        /// <summary>
        /// Top-left positions of every shot fired this level, kept until ClearLevel so the holes
        /// stay drawn.
        /// </summary>
        List<Vector2> vBulletHoles = new List<Vector2>();
        /// <summary>
        /// All crabs spawned this level, alive or dead; its count, compared with enemysToClear,
        /// both stops spawning and gates the pass check.
        /// </summary>
        List<Crab> vCrab = new List<Crab>();
        List<Splatter> vSplatter = new List<Splatter>();
        /// <summary>
        /// At most 10 items at once, because MoveObjects adds one only while the count is below 10;
        /// crabs refer to them by list index.
        /// </summary>
        List<LanvaVik> vLanvaVik = new List<LanvaVik>();
        /// <summary>
        /// Draw offset of the scope texture, kept in [-screen.Width, 0] by [-screen.Height, 0]; the
        /// aim point is screen size plus this offset, less 5.
        /// </summary>
        Vector2 vScope;
        Texture2D tScope;
        Texture2D tBackground;
        Texture2D tBackgroundOffice, tBackgroundPingPong, tBackgroundBar, tBackgroundBeach;
        Texture2D tBulletHole;
        Texture2D tTarget;
        Texture2D tTargetHit;
        Texture2D tCrab4, tCrab5, tCrab6, tCrab7, tCrabDead;
        Texture2D tOSFiji;
        Texture2D tPause;
        SpriteFont FontTraktor;
        Vector2 FontPos;
        /// <summary>
        /// Per-level kill counts, split by whether the crab was carrying an item when shot; only
        /// CalculateScore turns them into score.
        /// </summary>
        int birdsWithoutSpice = 0, birdsWithSpice = 0;
        /// <summary>
        /// Pixel copies of the textures, filled in LoadContent, used by IntersectPixels for
        /// per-pixel hit and pickup tests.
        /// </summary>
        Color[] tdBullet;
        Color[] tdCrab4, tdCrab5, tdCrab6, tdCrab7;
        Color[] tdLanvaVik;
        /// <summary>
        /// fireReleased makes the trigger fire once per press: a shot clears it and only a released
        /// trigger sets it again.
        /// </summary>
        bool usingScope = false, fireReleased = true;
        int scopeTimer = 0;
        /// <summary>
        /// A held Start only stores the toggled value in gamePausedNextState; gamePaused takes it
        /// when Start is released, so one press toggles once.
        /// </summary>
        bool gamePaused = false, gamePausedNextState = false;
        bool gameLevelPassed = false, gameLevelFailed = false;
        /// <summary>
        /// Index of the current level, raised by one when A is pressed on the pass screen and
        /// passed to SetupGameLevel.
        /// </summary>
        int gameStage = 0;
        Rectangle screen;
        /// <summary>
        /// Chance per Update that a crab spawns; at 0.01 that is about one crab every 100 updates.
        /// </summary>
        float spawnRate = 0.01f;
        int enemysToClear = 20;
        Random random;
        ParticleEngine.BloodParticleSystem blood;
        bool canEnterSideRight = false;
        SoundEffect whistleLong;
        SoundEffect[] shotFired, shotenemy;

        /// <summary>
        /// Registers the blood particle system with the game's components so the framework updates
        /// and draws it apart from this scene.
        /// </summary>
        public GameSceneFiji(OperationEngine game)
            : base(game)
        {
            random = new Random();
            game.Content.RootDirectory = "Content";
            blood = new ParticleEngine.BloodParticleSystem(Game, 10);
            game.Components.Add(blood);
        }
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Allows the game to load content, such as textures and fonts, that are shared between game pieces.
        /// </summary>
        protected override void LoadContent()
        {
            // The viewport rectangle sets the play area for off-screen tests, spawn edges, scope
            // limits and full-screen overlays.
            screen = new Rectangle(game.GraphicsDevice.Viewport.X, game.GraphicsDevice.Viewport.Y,
                                   game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            FontTraktor = game.Content.Load<SpriteFont>("Traktor");
            tBackgroundOffice = game.Content.Load<Texture2D>("Game/Scene/Fiji/backgroundOffice");
            tBackgroundPingPong = game.Content.Load<Texture2D>("Game/Scene/Fiji/backgroundPingPong");
            tBackgroundBar = game.Content.Load<Texture2D>("Game/Scene/Fiji/backgroundBar");
            tBackgroundBeach = game.Content.Load<Texture2D>("Game/Scene/Fiji/backgroundBeach");
            tScope = game.Content.Load<Texture2D>("scope");
            tBulletHole = game.Content.Load<Texture2D>("BulletHole");
            tTarget = game.Content.Load<Texture2D>("target");
            tCrab4 = game.Content.Load<Texture2D>("Game/Scene/Fiji/crab4");
            tCrab5 = game.Content.Load<Texture2D>("Game/Scene/Fiji/crab5");
            tCrab6 = game.Content.Load<Texture2D>("Game/Scene/Fiji/crab6");
            tCrab7 = game.Content.Load<Texture2D>("Game/Scene/Fiji/crab7");
            tCrabDead = game.Content.Load<Texture2D>("Game/Scene/Fiji/crabdead");
            tTargetHit = game.Content.Load<Texture2D>("targetHit");
            tOSFiji = game.Content.Load<Texture2D>("Game/Scene/Fiji/osFiji");
            tPause = game.Content.Load<Texture2D>("Pause");
            whistleLong = game.Content.Load<SoundEffect>("Global/whistleLong");
            // Each shot plays a random entry of these arrays, so the four slots give the random
            // index something to pick from.
            shotFired = new SoundEffect[4];
            shotenemy = new SoundEffect[4];
            shotFired[0] = game.Content.Load<SoundEffect>("Global/gunshot");
            shotFired[1] = game.Content.Load<SoundEffect>("Global/gunshot");
            shotFired[2] = game.Content.Load<SoundEffect>("Global/gunshot");
            shotFired[3] = game.Content.Load<SoundEffect>("Global/gunshot");
            shotenemy[0] = game.Content.Load<SoundEffect>("Global/shotEagle0");
            shotenemy[1] = game.Content.Load<SoundEffect>("Global/shotEagle1");
            shotenemy[2] = game.Content.Load<SoundEffect>("Global/shotEagle2");
            shotenemy[3] = game.Content.Load<SoundEffect>("Global/shotEagle3");
            // GetData copies each texture's pixels row by row into an array of width times height,
            // the layout IntersectPixels indexes into.
            tdBullet = new Color[tBulletHole.Width * tBulletHole.Height];
            tBulletHole.GetData(tdBullet);
            tdCrab4 = new Color[tCrab4.Width * tCrab4.Height];
            tCrab4.GetData(tdCrab4);
            tdCrab5 = new Color[tCrab5.Width * tCrab5.Height];
            tCrab5.GetData(tdCrab5);
            tdCrab6 = new Color[tCrab6.Width * tCrab6.Height];
            tCrab6.GetData(tdCrab6);
            tdCrab7 = new Color[tCrab7.Width * tCrab7.Height];
            tCrab7.GetData(tdCrab7);
            tdLanvaVik = new Color[tOSFiji.Width * tOSFiji.Height];
            tOSFiji.GetData(tdLanvaVik);
            // Starting offset of the scope; with a 1280 by 720 viewport it puts the aim point at
            // (635, 355), near the centre.
            vScope = new Vector2(-640, -360);
            tBackground = tBackgroundOffice;
            SetupLanvaVik();

            FontPos = new Vector2(game.Window.ClientBounds.Width / 2, 75);
        }
        /// <summary>
        /// Only one block runs game logic, and only while no pause, pass or fail flag is set; the
        /// pass and fail blocks only wait for A.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            CheckPause();
            // Raising gameStage and clearing gameLevelPassed in the same step means a held A
            // advances only one level, because this block stops running once the flag is false.
            if (gameLevelPassed)
            {
                GamePadState gamePadState = GamePad.GetState(game.GamePadPlayerIndex);
                if (gamePadState.IsButtonDown(Buttons.A))
                {
                    gameLevelPassed = false;
                    ClearLevelScores();
                    gameStage++;
                    SetupGameLevel(gameStage);
                }
            }
            if (gameLevelFailed)
            {
                GamePadState gamePadState = GamePad.GetState(game.GamePadPlayerIndex);
                if (gamePadState.IsButtonDown(Buttons.A))
                {
                    // The level counts are cleared before ResetGame, so kills from a failed
                    // attempt earn nothing.
                    if (game.gameTotalLivesLeft != 0)
                    {
                        ClearLevelScores();
                        ResetGame();
                        gameLevelPassed = false;
                        gameLevelFailed = false;
                        SetupGameLevel(gameStage);
                    }
                    else
                    {
                        game.SaveHighScore();
                        game.sceneMenu.Enabled = true;
                        game.sceneMenu.Visible = true;
                        Visible = false;
                        Enabled = false;
                    }
                }
            }
            if (!gamePaused && !gameLevelPassed && !gameLevelFailed)
            {
                CheckLevelFailed();
                CheckLevelPassed();
                HandleInput();
                MoveObjects();
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// Fails the level only when all 10 items are lost: the list never holds more than 10, so
        /// offScreen reaches 10 only on the last item, and lives drop once before the fail flag
        /// stops this check from running again.
        /// </summary>
        private void CheckLevelFailed()
        {
            int offScreen = 0;
            for (int index = 0; index < vLanvaVik.Count; index++)
            {
                // An item counts as lost once it is more than 300 px past the right edge, or its
                // position minus its width is more than 300 px past the left edge. A carried item,
                // 20 px right of its crab, is so lost before the crab counts as gone.
                if (vLanvaVik[index].location.X > screen.Width + 300)
                {
                    offScreen++;
                }
                else if ((vLanvaVik[index].location.X - tOSFiji.Width) < -300)
                {
                    offScreen++;
                }

                if (offScreen == 10)
                {
                    gameLevelFailed = true;
                    game.gameTotalLivesLeft--;
                }
            }
        }
        /// <summary>
        /// Reads the pad again before the release test; a press and a release are seen on separate
        /// frames, so the toggle applies on the frame Start comes up.
        /// </summary>
        private void CheckPause()
        {
            GamePadState gamePadState = GamePad.GetState(game.GamePadPlayerIndex);

            if (gamePadState.IsButtonDown(Buttons.Start))
            {
                if (!gamePaused)
                {
                    gamePausedNextState = true;
                }
                else
                {
                    gamePausedNextState = false;
                }
            }
            gamePadState = GamePad.GetState(game.GamePadPlayerIndex);
            if (gamePadState.IsButtonUp(Buttons.Start))
            {
                gamePaused = gamePausedNextState;
            }
        }
        /// <summary>
        /// Levels 0 to 8 set spawn chance, crab count and whether crabs may enter from the right;
        /// backgrounds change only at levels 2, 4 and 6 and carry over to the levels after. Any
        /// other value matches no branch and keeps the previous settings.
        /// </summary>
        private void SetupGameLevel(int gameLevel)
        {
            if (gameLevel == 0)
            {
                spawnRate = 0.01f;
                enemysToClear = 20;
                canEnterSideRight = false;
            }
            if (gameLevel == 1)
            {
                spawnRate = 0.02f;
                enemysToClear = 40;
                canEnterSideRight = false;
            }
            if (gameLevel == 2)
            {
                spawnRate = 0.01f;
                enemysToClear = 40;
                canEnterSideRight = true;
                tBackground = tBackgroundPingPong;
            }
            if (gameLevel == 3)
            {
                spawnRate = 0.03f;
                enemysToClear = 60;
                canEnterSideRight = false;
            }
            if (gameLevel == 4)
            {
                spawnRate = 0.02f;
                enemysToClear = 40;
                canEnterSideRight = true;
                tBackground = tBackgroundBar;
            }
            if (gameLevel == 5)
            {
                spawnRate = 0.04f;
                enemysToClear = 80;
                canEnterSideRight = false;
            }
            if (gameLevel == 6)
            {
                spawnRate = 0.03f;
                enemysToClear = 60;
                canEnterSideRight = true;
                tBackground = tBackgroundBeach;
            }
            if (gameLevel == 7)
            {
                spawnRate = 0.05f;
                enemysToClear = 100;
                canEnterSideRight = false;
            }
            if (gameLevel == 8)
            {
                spawnRate = 0.08f;
                enemysToClear = 160;
                canEnterSideRight = true;
            }
        }
        private void ClearLevelScores()
        {
            birdsWithSpice = 0;
            birdsWithoutSpice = 0;
        }
        /// <summary>
        /// The level passes only after every crab has spawned, each one is dead or more than 300 px
        /// off either edge, and all 10 items exist. Spawning adds an item on every crab once 10 or
        /// fewer spawns remain, so the tenth item is in place by the last crab.
        /// </summary>
        private void CheckLevelPassed()
        {
            if (vCrab.Count >= enemysToClear)
            {
                // CheckLevelFailed runs first in the same update, so a level that fails and clears
                // on one frame counts as failed.
                if (!gameLevelFailed)
                {
                    int offScreen = 0;
                    for (int index = 0; index < vCrab.Count; index++)
                    {
                        if (vCrab[index].dead)
                        {
                            offScreen++;
                        }
                        else if (vCrab[index].location.X > screen.Width + 300)
                        {
                            offScreen++;
                        }
                        else if (vCrab[index].location.X < -300)
                        {
                            offScreen++;
                        }
                    }

                    if (vLanvaVik.Count == 10 && offScreen >= enemysToClear)
                    {
                        gameLevelPassed = true;
                        whistleLong.Play();
                        // ResetGame runs here, before the pass screen, so the score shown there
                        // already includes this level; the kill counts stay until A clears them.
                        ResetGame();
                    }
                }
            }
        }
        private void ResetGame()
        {
            ClearLevel();
            CalculateScore();
            SetupLanvaVik();
        }
        /// <summary>
        /// Adds one point per kill, then takes off half the item-carrier kills with integer
        /// division: 15 plain and 5 carrier kills give 20 minus 2, so 18 points.
        /// </summary>
        private void CalculateScore()
        {
            game.gameTotalScore = game.gameTotalScore + birdsWithoutSpice + birdsWithSpice;
            game.gameTotalScore = game.gameTotalScore - (birdsWithSpice / 2);
        }
        private void SetupLanvaVik()
        {
        }
        /// <summary>
        /// Empties the crab and item lists together, so no crab keeps an item index that points
        /// into a changed list; bullet holes go too and the scope returns to its start.
        /// </summary>
        private void ClearLevel()
        {
            for (int i = 0; i < vCrab.Count; )
            {
                vCrab.Remove(vCrab[i]);
            }
            for (int i = 0; i < vLanvaVik.Count; )
            {
                vLanvaVik.Remove(vLanvaVik[i]);
            }
            for (int i = 0; i < vBulletHoles.Count; )
            {
                vBulletHoles.Remove(vBulletHoles[i]);
            }
            vScope = new Vector2(-640, -360);
        }
        private void MoveObjects()
        {
            // At most enemysToClear crabs are ever created per level, because spawning stops once
            // the list reaches that count.
            if (vCrab.Count < enemysToClear)
            {
                if (random.NextDouble() < spawnRate)
                {
                    bool movingRight = true;
                    // Crabs start one crab width past the left edge moving right, or, on levels
                    // that allow it, half the time one width past the right edge moving left.
                    float x = -tCrab4.Width;
                    if (canEnterSideRight)
                    {
                        if (random.NextDouble() > 0.5)
                        {
                            movingRight = false;
                            x = screen.Width + tCrab4.Width;
                        }
                    }
                    // Next excludes its upper bound, so y falls in [500, 640 - crab height).
                    float y = random.Next(500, 640 - tCrab4.Height);
                    vCrab.Add(new Crab(x, y, movingRight));
                    // An item is added at the crab's spawn point half the time, and always once
                    // enemysToClear minus the crab count is 10 or less. With 20 to clear, every
                    // spawn from the tenth crab on adds one until there are 10.
                    if (vLanvaVik.Count < 10)
                    {
                        if (random.NextDouble() > 0.5)
                        {
                            vLanvaVik.Add(new LanvaVik(x, y));
                        }
                        else if (enemysToClear - vCrab.Count <= 10)
                        {
                            vLanvaVik.Add(new LanvaVik(x, y));
                        }
                    }
                }
            }
            for (int index = 0; index < vCrab.Count; index++)
            {
                if (vCrab[index].alive)
                {
                    if (vCrab[index].movingRight)
                    {
                        // Crabs moving right advance 2 or 3 px per update and moving left 2 or 3
                        // px back; Y drifts by -1, 0 or +1.
                        vCrab[index].location = new Vector2(vCrab[index].location.X + random.Next(2, 4), vCrab[index].location.Y - random.Next(-1, 2));
                    }
                    else
                    {
                        vCrab[index].location = new Vector2(vCrab[index].location.X + random.Next(-3, -1), vCrab[index].location.Y - random.Next(-1, 2));
                    }

                }
                else
                {
                    // A crab shot in HandleInput has alive cleared at once; dead is set here on
                    // the next movement pass, and either flag draws the dead texture and counts as
                    // cleared.
                    vCrab[index].dead = true;
                }

                // flapped cycles 0 to 41 for every crab, dead or alive, and picks the animation
                // frame in GetenemyTextureData and Draw.
                if (vCrab[index].flapped > 40)
                {
                    vCrab[index].flapped = 0;
                }
                else
                {
                    vCrab[index].flapped++;
                }
            }
            for (int creatureIndex = 0; creatureIndex < vCrab.Count; creatureIndex++)
            {
                // Every crab frame uses tCrab4's size for its rectangle, which the pixel tests
                // rely on: IntersectPixels indexes each frame's data with this width.
                Rectangle creatureRectangle = new Rectangle((int)vCrab[creatureIndex].location.X,
                                                    (int)vCrab[creatureIndex].location.Y, tCrab4.Width, tCrab4.Height);
                for (int snackIndex = 0; snackIndex < vLanvaVik.Count; snackIndex++)
                {
                    // hasLanvaVik holds an index into vLanvaVik, with -1 meaning none. The items
                    // must therefore keep their order while crabs hold them. ClearLevel empties
                    // both lists together for this reason.
                    if (IsLanvaVikBeingCarried(snackIndex) == -1)
                    {
                        Rectangle snackRectangle = new Rectangle((int)vLanvaVik[snackIndex].location.X,
                                                            (int)vLanvaVik[snackIndex].location.Y, tOSFiji.Width, tOSFiji.Height);
                        // A crab picks up only while alive and empty-handed, and only an item no
                        // crab holds, first by bounding box and then by opaque pixel overlap with
                        // the crab's current frame.
                        if (snackRectangle.Intersects(creatureRectangle) && vCrab[creatureIndex].hasLanvaVik == -1 && vCrab[creatureIndex].alive)
                        {
                            Color[] tdMonster = GetenemyTextureData(creatureIndex);
                            if (IntersectPixels(creatureRectangle, tdMonster, snackRectangle, tdLanvaVik))
                            {
                                vCrab[creatureIndex].hasLanvaVik = snackIndex;
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < vLanvaVik.Count; i++)
            {
                // A carried item is moved each update to 20 px right of and 30 px above its crab;
                // once the crab is shot and lets go, the item stays where it was.
                if (IsLanvaVikBeingCarried(i) != -1)
                {
                    vLanvaVik[i].location = new Vector2(vCrab[IsLanvaVikBeingCarried(i)].location.X + 20, vCrab[IsLanvaVikBeingCarried(i)].location.Y-30);
                }
            }
            //  Lower Duration of bullet splath, from the end so a removal skips none
            for (int index = vSplatter.Count - 1; index >= 0; index--)
            {
                vSplatter[index].duration--;
                if (vSplatter[index].duration < 0)
                {
                    vSplatter.Remove(vSplatter[index]);
                }
            }
        }
        /// <summary>
        /// Returns the index of the first crab whose hasLanvaVik equals the given item index, or -1
        /// when none holds it.
        /// </summary>
        private int IsLanvaVikBeingCarried(int LanvaVik)
        {
            for (int index = 0; index < vCrab.Count(); index++)
            {
                if (vCrab[index].hasLanvaVik == LanvaVik)
                {
                    return index;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the smallest item X truncated to int, or screen.Width when there are no items or
        /// none lies further left.
        /// </summary>
        private int closestLanvaVik()
        {
            int retLanvaVik = screen.Width;
            for (int index = 0; index < vLanvaVik.Count(); index++)
            {
                if (vLanvaVik[index].location.X < retLanvaVik)
                {
                    retLanvaVik = (int)vLanvaVik[index].location.X;
                }
            }
            return retLanvaVik;
        }
        /* Handles inputs for getting inputs from GamerPad */

        private void HandleInput()
        {
            GamePadState gamePadState = GamePad.GetState(game.GamePadPlayerIndex);

            // The scope is shown, moved and fired only while the left trigger is held; letting go
            // hides it on the next update.
            if (gamePadState.IsButtonDown(Buttons.LeftTrigger))
            {
                usingScope = true;
                GamePadState leftScopeState = GamePad.GetState(game.GamePadPlayerIndex);
                // Each stick direction moves the scope 3 px per update, and the bound checks stop
                // it at the viewport edges instead of clamping.
                if (leftScopeState.IsButtonDown(Buttons.LeftThumbstickRight))
                {
                    if (vScope.X + 3 <= 0)
                    {
                        vScope.X += 3;
                    }
                }
                GamePadState rightScopeState = GamePad.GetState(game.GamePadPlayerIndex);
                if (rightScopeState.IsButtonDown(Buttons.LeftThumbstickLeft))
                {
                    if (vScope.X - 3 >= screen.Width * -1)
                    {
                        vScope.X -= 3;
                    }
                }
                GamePadState upScopeState = GamePad.GetState(game.GamePadPlayerIndex);
                if (upScopeState.IsButtonDown(Buttons.LeftThumbstickDown))
                {
                    if (vScope.Y + 3 <= 0)
                    {
                        vScope.Y += 3;
                    }
                }
                GamePadState downScopeState = GamePad.GetState(game.GamePadPlayerIndex);
                if (downScopeState.IsButtonDown(Buttons.LeftThumbstickUp))
                {
                    if (vScope.Y - 3 >= screen.Height * -1)
                    {
                        vScope.Y -= 3;
                    }
                }
                GamePadState fireState = GamePad.GetState(game.GamePadPlayerIndex);
                if (fireState.IsButtonDown(Buttons.RightTrigger))
                {
                    if (fireReleased)
                    {
                        // The hole, the hit rectangle and the aim point all sit 5 px up and left
                        // of screen size plus the scope offset.
                        vBulletHoles.Add(new Vector2(screen.Width + vScope.X - 5, screen.Height + vScope.Y - 5));
                        shotFired[random.Next(0, shotFired.Length)].Play();
                        Rectangle rectBullet = new Rectangle((int)(screen.Width + vScope.X - 5), (int)(screen.Height + vScope.Y - 5), tBulletHole.Width, tBulletHole.Height);
                        for (int creatureIndex = 0; creatureIndex < vCrab.Count; creatureIndex++)
                        {
                            Rectangle rectenemy = new Rectangle((int)vCrab[creatureIndex].location.X,
                                                                (int)vCrab[creatureIndex].location.Y, tCrab4.Width, tCrab4.Height);
                            // One shot can kill every live crab whose opaque pixels overlap the
                            // bullet hole's opaque pixels; already-shot crabs are skipped.
                            if (rectBullet.Intersects(rectenemy))
                            {
                                if (vCrab[creatureIndex].alive)
                                {
                                    Color[] tdenemy = GetenemyTextureData(creatureIndex);
                                    if (IntersectPixels(rectenemy, tdenemy, rectBullet, tdBullet))
                                    {
                                        // The splatter is placed 75 px up and left of the bullet's
                                        // corner.
                                        vSplatter.Add(new Splatter(rectBullet.X - (75), rectBullet.Y - (75)));

                                        // Shooting a carrying crab clears its item index, so the
                                        // item stops following it, and scores in the carrier
                                        // count.
                                        if (vCrab[creatureIndex].hasLanvaVik != -1)
                                        {
                                            vCrab[creatureIndex].hasLanvaVik = -1;
                                            birdsWithSpice++;
                                        }
                                        else
                                        {
                                            birdsWithoutSpice++;
                                        }

                                        vCrab[creatureIndex].alive = false;
                                        blood.AddParticles(new Vector2(rectBullet.X, rectBullet.Y));
                                        shotenemy[random.Next(0, shotenemy.Length)].Play();
                                    }
                                }
                            }
                        }
                        fireReleased = false;
                        // Returning skips the release check below, so fireReleased stays false
                        // until a later update sees the trigger up.
                        return;
                    }
                }
                fireState = GamePad.GetState(game.GamePadPlayerIndex);
                if (fireState.IsButtonUp(Buttons.RightTrigger))
                {
                    fireReleased = true;
                }
            }
            else if (GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.LeftTrigger))
            {
                scopeTimer++;
            }
            else if (usingScope)
            {
                usingScope = false;
            }
        }
        /// <summary>
        /// Chooses the same frame Draw shows for a given flapped value, so hits and pickups test
        /// the pixels on screen: 0 to 9 crab4, 10 to 19 crab5, 20 to 29 crab6, 30 to 41 crab7.
        /// </summary>
        private Color[] GetenemyTextureData(int i)
        {
            Color[] retCreature;
            if (vCrab[i].flapped < 10)
            {
                retCreature = tdCrab4;
            }
            else if (vCrab[i].flapped < 20)
            {
                retCreature = tdCrab5;
            }
            else if (vCrab[i].flapped < 30)
            {
                retCreature = tdCrab6;
            }
            else
            {
                retCreature = tdCrab7;
            }
            return retCreature;
        }
        /// <summary>
        /// Both arrays must hold their rectangle's width times height pixels. Rectangles that do
        /// not overlap give top &gt;= bottom or left &gt;= right, so the loops never run and the
        /// result is false. For A at (100, 200) with width 50, point (110, 205) reads dataA index
        /// 10 + 5 * 50 = 260.
        /// </summary>
        static bool IntersectPixels(Rectangle rectangleA, Color[] dataA,Rectangle rectangleB, Color[] dataB)
        {
            // Find the bounds of the rectangle intersection
            int top = Math.Max(rectangleA.Top, rectangleB.Top);
            int bottom = Math.Min(rectangleA.Bottom, rectangleB.Bottom);
            int left = Math.Max(rectangleA.Left, rectangleB.Left);
            int right = Math.Min(rectangleA.Right, rectangleB.Right);

            // Check every point within the intersection bounds
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    // Get the color of both pixels at this point
                    Color colorA = dataA[(x - rectangleA.Left) +
                                         (y - rectangleA.Top) * rectangleA.Width];
                    Color colorB = dataB[(x - rectangleB.Left) +
                                         (y - rectangleB.Top) * rectangleB.Width];

                    // If both pixels are not completely transparent,
                    if (colorA.A != 0 && colorB.A != 0)
                    {
                        // then an intersection has been found
                        return true;
                    }
                }
            }

            // No intersection found
            return false;
        }
        /// <summary>
        /// Allows the game to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draws into the shared SpriteBatch from the game services without calling Begin or
            // End, so that batch must already be begun when this runs.
            SpriteBatch spriteBatch = (SpriteBatch)this.Game.Services.GetService(typeof(SpriteBatch));
                spriteBatch.Draw(tBackground, screen, Color.White);

                foreach (Vector2 hole in vBulletHoles)
                {
                    spriteBatch.Draw(tBulletHole, hole, Color.White);
                }
                foreach (LanvaVik s in vLanvaVik)
                {
                    spriteBatch.Draw(tOSFiji, s.location, Color.White);
                }
                // Dead crabs are drawn before live ones so live crabs appear on top of the bodies.
                foreach (Crab cc in vCrab)
                {
                    if (cc.dead)
                    {
                        spriteBatch.Draw(tCrabDead, cc.location, Color.White);
                    }
                    else if (!cc.alive)
                    {
                        spriteBatch.Draw(tCrabDead, cc.location, Color.White);
                    }
                }
                foreach (Crab c in vCrab)
                {
                    if (c.alive)
                    {
                        if (c.flapped < 10)
                        {
                            spriteBatch.Draw(tCrab4, c.location, Color.White);
                        }
                        else if (c.flapped < 20)
                        {
                            spriteBatch.Draw(tCrab5, c.location, Color.White);
                        }
                        else if (c.flapped < 30)
                        {
                            spriteBatch.Draw(tCrab6, c.location, Color.White);
                        }
                        else
                        {
                            spriteBatch.Draw(tCrab7, c.location, Color.White);
                        }
                    }
                }
                // The scope texture is drawn black-tinted at its offset, over the field and under
                // any overlay.
                if (usingScope)
                {
                    spriteBatch.Draw(tScope, vScope, Color.Black);
                }
            /*  All game state draw calls go after confirming game state     */
            if (gamePaused)
            {
                var sizePaused = FontTraktor.MeasureString("Paused");
                var rectPause = new Rectangle(0, 0, screen.Width, screen.Height);

                spriteBatch.Draw(tBackground, rectPause, Color.SlateGray);
                var PausePos = new Vector2((screen.Width / 2) - (tPause.Width / 2), (screen.Height / 2) - (tPause.Height / 2));
                spriteBatch.Draw(tPause, PausePos, Color.White);
            }
            if (gameLevelPassed)
            {
                string text = "Score = "
                    + game.gameTotalScore
                    + "\nenemys Stopped = "
                    + (birdsWithoutSpice + birdsWithSpice)
                    + "\nOld Spice Scratched Penalty = "
                    + (birdsWithSpice/2);
                var size = FontTraktor.MeasureString(text);
                var rect = new Rectangle(0, 0, screen.Width, screen.Height);

                spriteBatch.Draw(tBackground, rect, Color.Black);
                var position = new Vector2(screen.Width / 2, screen.Height / 2);
                // Using half the measured text size as origin centres the multi-line text on the
                // screen.
                spriteBatch.DrawString(FontTraktor, text, position, Color.White, 0, FontTraktor.MeasureString(text) / 2, 1, SpriteEffects.None, 0.5f);
            }
            if (gameLevelFailed)
            {
                // Lives were already lowered in CheckLevelFailed, so this shows the retries that
                // remain.
                string text = "Monumental Fail"
                        + "\n" + game.gameTotalLivesLeft.ToString() + " Retries Left";
                if (game.gameTotalLivesLeft == 0)
                {
                    text +=
                        "\n\nGame Over"
                        + "\nTotal Score: " + game.gameTotalScore;
                }
                var size = FontTraktor.MeasureString(text);
                var rect = new Rectangle(0, 0, screen.Width, screen.Height);

                spriteBatch.Draw(tBackground, rect, Color.Black);
                var position = new Vector2(screen.Width / 2, screen.Height / 2);
                spriteBatch.DrawString(FontTraktor, text, position, Color.White, 0, FontTraktor.MeasureString(text) / 2, 1, SpriteEffects.None, 0.5f);
            }
            if (!gamePaused && !gameLevelPassed && !gameLevelFailed)
            {
                // During play only the current level's kill count is shown, centred on FontPos
                // near the top of the window.
                string text = "" + (birdsWithoutSpice + birdsWithSpice);

                Vector2 FontOrigin = FontTraktor.MeasureString(text) / 2;
                spriteBatch.DrawString(FontTraktor, text,
                FontPos, Color.Red, 0, FontOrigin, 1, SpriteEffects.None, 0.5f);
            }
            /*  End of all game state draw calls     */
        }
    }
}
