/*
 * Plays the Matterhorn scene through scripted pad input and checks eagle shots, pausing, level
 * results, backgrounds and scoring. Each test hands Run an iterator that yields helper scripts
 * such as StartGame, Hunt, Press and Frames and asserts on scene fields read by name. Hunt aims at
 * enabled, living eagles with x between 0 and 1130. One test runs the game a second time to find
 * the saved table still there; the pixel test calls the scene's static IntersectPixels by
 * reflection without Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace OperationLanvaVik.Tests
{
    public class MatterhornTests : GameTest
    {
        GameSceneMatterhorn Stage
        {
            get { return game.sceneMatterhorn; }
        }

        List<Eagle> Eagles
        {
            get { return (List<Eagle>)Get(Stage, "vEagles"); }
        }

        /// <summary>
        /// Reads an int field of the scene by name, such as gameStage or birdsAdded.
        /// </summary>
        int Count(string field)
        {
            return (int)Get(Stage, field);
        }

        IEnumerable Hunt(Func<bool> done)
        {
            // new Vector2(75) sets both x and y to 75, so each target lies 75 right of and 75
            // below the eagle's location.
            return Hunt(Stage, () => Eagles.Where(e => e.enabled && e.alive && e.location.X > 0 && e.location.X < 1130)
                .Select(e => e.location + new Vector2(75)), done);
        }

        [Fact]
        public void AShotOnAnEagleCountsAndBurstsBlood()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return StartGame();
                // Waits until an eagle is enabled and past the left edge, so Hunt has a target.
                yield return Until(() => Eagles.Any(e => e.enabled && e.location.X > 0));
                yield return Hunt(() => Kills(Stage) > 0);
                Assert.Equal(1, Kills(Stage));
                Eagle hit = Eagles.Single(e => !e.alive);
                // The shot leaves at least one bullet hole and a blood burst of 40 to 80 live
                // particles.
                Assert.NotEmpty((List<Vector2>)Get(Stage, "vBulletHoles"));
                Assert.InRange((int)Get(Get(Stage, "blood"), "live"), 40, 80);
                // alive falls at the hit and dead follows later; the dead eagle is then disabled
                // and its kill is not counted twice.
                yield return Until(() => hit.dead);
                Assert.False(hit.enabled);
                Assert.Equal(1, Kills(Stage));
            }
        }

        [Fact]
        public void StartPausesAndResumesOnRelease()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return StartGame();
                yield return Until(() => Eagles.Any(e => e.enabled && e.location.X > 0));
                // Holding Start does nothing; the pause comes on the release.
                Pad.Button(Pad.Start, true);
                yield return Frames(3);
                Assert.False(Flag(Stage, "gamePaused"));
                Pad.Button(Pad.Start, false);
                yield return Frames(3);
                Assert.True(Flag(Stage, "gamePaused"));

                // While paused, 200 frames move no eagle.
                List<Vector2> before = Eagles.Select(e => e.location).ToList();
                yield return Frames(200);
                Assert.Equal(before, Eagles.Select(e => e.location));

                // A full press of Start resumes, and the eagles move on from where they stopped.
                yield return Press(Pad.Start);
                Assert.False(Flag(Stage, "gamePaused"));
                Assert.NotEqual(before, Eagles.Select(e => e.location));
            }
        }

        [Fact]
        public void ClearingTheLevelShowsTheScoreAndAGoesOn()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return StartGame();
                // Hunting until the level ends must pass it, and the total becomes kills minus
                // half the eagles still carrying spice, rounded down by integer division: 20 kills
                // with 3 carriers give 20 - 1 = 19.
                yield return Hunt(() => Flag(Stage, "gameLevelPassed") || Flag(Stage, "gameLevelFailed"));
                Assert.True(Flag(Stage, "gameLevelPassed"));
                int carrying = Count("birdsWithSpice");
                Assert.Equal(Kills(Stage) - carrying / 2, game.gameTotalScore);

                // A on the passed result moves to stage 1 with kills and birdsAdded back at zero
                // and all 200 eagles alive but waiting, disabled.
                yield return Press(Pad.A);
                Assert.False(Flag(Stage, "gameLevelPassed"));
                Assert.Equal(1, Count("gameStage"));
                Assert.Equal(0, Kills(Stage));
                Assert.Equal(0, Count("birdsAdded"));
                Assert.Equal(200, Eagles.Count(e => !e.enabled && e.alive));

                // Levels 2, 4 and 6 bring new backgrounds; the others keep the one before.
                Assert.Same(Get(Stage, "tBackgroundGym"), Get(Stage, "tBackground"));
                // Setting gameLevelPassed by hand and pressing A skips a level each time, so five
                // presses take the stage from 1 to 6.
                foreach (string background in new[] { "Tailor", "Tailor", "DiningRoom", "DiningRoom", "Snowy" })
                {
                    Set(Stage, "gameLevelPassed", true);
                    yield return Press(Pad.A);
                    Assert.Same(Get(Stage, "tBackground" + background), Get(Stage, "tBackground"));
                }
                Assert.Equal(6, Count("gameStage"));

                // Level 6 lets eagles in from the right: those waiting or just come in past the
                // right edge are not cleared, so all spawned at once does not pass the level.
                Set(Stage, "spawnRate", 1f);
                // With spawnRate at 1, eagles come in until birdsAdded reaches eaglesToClear; two
                // frames later the level is still not passed.
                yield return Until(() => Count("birdsAdded") == Count("eaglesToClear"));
                yield return Frames(2);
                Assert.False(Flag(Stage, "gameLevelPassed"));
            }
        }

        [Fact]
        public void LosingTheBottlesFailsAndGameOverSavesTheTotal()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return StartGame();
                // Two lives and a total of 45; the first Lose leaves one life, and A retries with
                // the six bottles back in vLanvaVik.
                game.gameTotalLivesLeft = 2;
                game.gameTotalScore = 45;
                yield return Lose(Stage);
                Assert.Equal(1, game.gameTotalLivesLeft);
                yield return Press(Pad.A);
                Assert.False(Flag(Stage, "gameLevelFailed"));
                Assert.Equal(6, ((IList)Get(Stage, "vLanvaVik")).Count);

                yield return Lose(Stage);
                Assert.Equal(0, game.gameTotalLivesLeft);
                // Eagles shot in the attempt that ends the game.
                Set(Stage, "birdsWithoutSpice", 4);
                // At zero lives A ends the game; the table gets 45, so the four eagles of the
                // failed attempt add nothing.
                yield return Press(Pad.A);
                Assert.False(Stage.Visible || Stage.Enabled);
                Assert.True(game.sceneMenu.Visible && game.sceneMenu.Enabled);

                Guide.SimulateTrialMode = false;
                yield return Press(Pad.DPadDown);
                yield return Press(Pad.A);
                HighScoreData shown = (HighScoreData)Get(game.sceneHighScores, "highscores");
                Assert.Equal(new[] { "Player", "Not Signed In", "Player", "Player", "Player" }, shown.PlayerName);
                Assert.Equal(new[] { 50, 45, 40, 30, 20 }, shown.Score);

                // A new game starts clean: no result screen, and nothing from the last game.
                yield return Press(Pad.B);
                // B back to the menu, up to the first option, and A starts a new game.
                yield return Press(Pad.DPadUp);
                yield return Press(Pad.A);
                Assert.True(Stage.Enabled);
                Assert.False(Flag(Stage, "gameLevelFailed"));
                Assert.Equal(0, Kills(Stage));
                Assert.Equal(0, game.gameTotalScore);
            }

            // The table is still there on the next run.
            Run(NextRun);

            // After reaching the menu again, the table loaded from the file still holds the 45.
            IEnumerable NextRun()
            {
                yield return ToMenu();
                Assert.Equal(new[] { 50, 45, 40, 30, 20 }, game.highScores.LoadHighScores().Score);
            }
        }

        [Fact]
        public void TheDPadMovesTheAimItsWayAndCarriersCostHalfAPointRoundedDown()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return StartGame();
                // The right trigger is held at 32767 through the direction checks; each direction
                // held for 20 frames must move the aim at least 50 along it and not at all across
                // it.
                Pad.Axis(Pad.RightTrigger, 32767);
                foreach (int button in new[] { Pad.DPadRight, Pad.DPadLeft, Pad.DPadDown, Pad.DPadUp })
                {
                    Vector2 before = Aim(Stage);
                    Pad.Button(button, true);
                    yield return Frames(20);
                    Pad.Button(button, false);
                    yield return Frames(2);
                    Vector2 moved = Aim(Stage) - before;
                    Vector2 expected = button == Pad.DPadRight ? Vector2.UnitX : button == Pad.DPadLeft ? -Vector2.UnitX
                        : button == Pad.DPadDown ? Vector2.UnitY : -Vector2.UnitY;
                    Assert.True(Vector2.Dot(moved, expected) >= 50, button + " moved the aim by " + moved);
                    // new Vector2(expected.Y, expected.X) is the crossing axis: for (1, 0) it is
                    // (0, 1).
                    Assert.Equal(0, Vector2.Dot(moved, new Vector2(expected.Y, expected.X)));
                }
                Pad.Axis(Pad.RightTrigger, Pad.Released);

                // CalculateScore adds the 5 eagles without spice and the 3 with spice, then takes
                // off 3 / 2 = 1: 10 + 8 - 1 = 17.
                game.gameTotalScore = 10;
                Set(Stage, "birdsWithoutSpice", 5);
                Set(Stage, "birdsWithSpice", 3);
                Call(Stage, "CalculateScore");
                Assert.Equal(10 + 8 - 1, game.gameTotalScore);
            }
        }

        [Fact]
        public void OnlyAPixelOpaqueOnBothSidesHits()
        {
            MethodInfo intersect = typeof(GameSceneMatterhorn).GetMethod("IntersectPixels", BindingFlags.NonPublic | BindingFlags.Static);
            // A 4 by 4 sprite stored row by row, with one opaque pixel at x 1, y 2 (index 1 + 2 *
            // 4 = 9); placed at (100, 50), that pixel is at (101, 52).
            Color[] sprite = new Color[4 * 4];
            sprite[1 + 2 * 4] = Color.White;
            Color[] bullet = { Color.White };
            Color[] clear = { Color.Transparent };
            Rectangle spriteAt = new Rectangle(100, 50, 4, 4);

            // A hit needs both pixels opaque: the 1 by 1 bullet at (101, 52) hits, at (102, 52) it
            // meets a transparent sprite pixel, a transparent bullet never hits, and at (110, 52)
            // the rectangles do not overlap.
            Assert.True((bool)intersect.Invoke(null, new object[] { spriteAt, sprite, new Rectangle(101, 52, 1, 1), bullet }));
            Assert.False((bool)intersect.Invoke(null, new object[] { spriteAt, sprite, new Rectangle(102, 52, 1, 1), bullet }));
            Assert.False((bool)intersect.Invoke(null, new object[] { spriteAt, sprite, new Rectangle(101, 52, 1, 1), clear }));
            Assert.False((bool)intersect.Invoke(null, new object[] { spriteAt, sprite, new Rectangle(110, 52, 1, 1), bullet }));
        }
    }
}
