/*
 * Drives the game into the Fiji scene and checks its crabs. Each test hands Run an iterator script
 * that yields helper scripts and asserts between them, reading and writing scene fields by name.
 * ToFiji gets there the way play does, by marking Matterhorn's level 8 as passed and pressing A,
 * with the scene's random seeded so crab walks repeat. Hunt steers the aim at crabs picked by a
 * filter. The tests cover carried items and shots, a retried level, failing on the last carried
 * item with game over, and which crab frame the hit test uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace OperationLanvaVik.Tests
{
    public class FijiTests : GameTest
    {
        GameSceneFiji Stage
        {
            get { return game.sceneFiji; }
        }

        /// <summary>
        /// The scene's crab list, read by field name; one test replaces its contents outright.
        /// </summary>
        List<Crab> Crabs
        {
            get { return (List<Crab>)Get(Stage, "vCrab"); }
        }

        /// <summary>
        /// The scene's item list, typed as IList so a test can clear it and add LanvaVik objects; a
        /// crab's hasLanvaVik is an index into it.
        /// </summary>
        IList Items
        {
            get { return (IList)Get(Stage, "vLanvaVik"); }
        }

        /// <summary>
        /// Passes Matterhorn's level 8 the way the game does, which sets up level 9: the handover.
        /// </summary>
        IEnumerable ToFiji()
        {
            yield return StartGame();
            // Seeding the scene's random with 2 before the handover makes the crab walks the same
            // on every run.
            Set(Stage, "random", new Random(2));
            // With Matterhorn at stage 8 and its level marked passed, pressing A acts on the
            // result and hands control to Fiji, which the two asserts check.
            Set(game.sceneMatterhorn, "gameStage", 8);
            Set(game.sceneMatterhorn, "gameLevelPassed", true);
            yield return Press(Pad.A);
            Assert.False(game.sceneMatterhorn.Visible || game.sceneMatterhorn.Enabled);
            Assert.True(Stage.Visible && Stage.Enabled);
        }

        /// <summary>
        /// Crabs walk about as fast as the aim moves, so only crabs walking toward the aim are
        /// chased.
        /// </summary>
        IEnumerable Hunt(Func<Crab, bool> which, Func<bool> done)
        {
            // Only live crabs with x between 0 and 1160 are targets, aimed 60 right and 50 below
            // their location, and only while that point is left of the aim's x plus 30; with the
            // aim at x 400, a target at x 420 is chased and one at x 440 is not.
            return Hunt(Stage, () => Crabs.Where(c => c.alive && which(c) && c.location.X > 0 && c.location.X < 1160)
                .Select(c => c.location + new Vector2(60, 50))
                .Where(c => c.X < Aim(Stage).X + 30), done);
        }

        [Fact]
        public void CrabsBringItemsAndAShotOnOneCounts()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return ToFiji();
                // hasLanvaVik is -1 for a crab carrying nothing, so this waits for a carrier that
                // has walked past x 100.
                yield return Until(() => Crabs.Any(c => c.hasLanvaVik != -1 && c.location.X > 100));
                Crab carrier = Crabs.First(c => c.hasLanvaVik != -1);
                // A carried item sits 20 right of and 30 above its carrier.
                Assert.Equal(carrier.location + new Vector2(20, -30), ((LanvaVik)Items[carrier.hasLanvaVik]).location);
                Assert.True(carrier.location.Y >= 500 && carrier.location.Y < 640);

                // Shoots at any crab until the first kill, which must count once; the hit crab
                // drops its item.
                yield return Hunt(c => true, () => Kills(Stage) > 0);
                Assert.Equal(1, Kills(Stage));
                Crab hit = Crabs.Single(c => !c.alive);
                Assert.Equal(-1, hit.hasLanvaVik);
                // The shot starts a blood burst, so the blood system holds 40 to 80 live
                // particles.
                Assert.InRange((int)Get(Get(Stage, "blood"), "live"), 40, 80);
                // alive turns false at the hit, but dead only after one more step.
                yield return null;
                Assert.True(hit.dead);
            }
        }

        [Fact]
        public void ARetriedLevelAddsNothingForTheFailedAttempt()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return ToFiji();
                // Nine lives, so the failed attempts the loop may go through do not end the game.
                game.gameTotalLivesLeft = 9;
                // Repeats attempts until one fails with at least one kill, so the retry has a kill
                // it could wrongly score; passed or kill-less failed attempts go on with A.
                while (true)
                {
                    yield return Hunt(c => c.hasLanvaVik == -1,
                        () => Kills(Stage) > 0 || Flag(Stage, "gameLevelFailed") || Flag(Stage, "gameLevelPassed"));
                    yield return Until(() => Flag(Stage, "gameLevelFailed") || Flag(Stage, "gameLevelPassed"));
                    if (Flag(Stage, "gameLevelFailed") && Kills(Stage) > 0)
                    {
                        break;
                    }
                    yield return Press(Pad.A);
                }
                // Total and stage as they stand on the failed result, to compare after the retry.
                int total = game.gameTotalScore;
                int stage = (int)Get(Stage, "gameStage");

                // A on a failed result retries the same stage with kills back at zero and the
                // total unchanged.
                yield return Press(Pad.A);
                Assert.False(Flag(Stage, "gameLevelFailed"));
                Assert.Equal(stage, (int)Get(Stage, "gameStage"));
                Assert.Equal(0, Kills(Stage));
                Assert.Equal(total, game.gameTotalScore);
            }
        }

        [Fact]
        public void ALastCrabCarryingTheLastItemOffFailsAndGameOverSavesTheTotal()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return ToFiji();
                game.gameTotalLivesLeft = 2;
                // A total of 45 enters the default table of 50, 40, 30, 20, 10 between 50 and 40
                // and drops the 10.
                game.gameTotalScore = 45;

                // Nine items are gone and every crab but one is dead; the last crab carries the
                // last item off to the right. The level fails, it does not pass.
                Crabs.Clear();
                Items.Clear();
                // Nineteen crabs already dead and placed off screen at x -500, so only the crab
                // added last is alive.
                for (int i = 0; i < 19; i++)
                {
                    Crabs.Add(new Crab(-500, 600, true) { alive = false, dead = true });
                }
                // Items 0 to 8 sit at x 2000, out of play; item 9 at (1420, 570) is 20 right of
                // and 30 above the crab at (1400, 600), the carried offset checked in the first
                // test.
                for (int i = 0; i < 10; i++)
                {
                    Items.Add(new LanvaVik(i < 9 ? 2000 : 1420, 570));
                }
                Crabs.Add(new Crab(1400, 600, true) { hasLanvaVik = 9 });
                yield return Until(() => Flag(Stage, "gameLevelFailed") || Flag(Stage, "gameLevelPassed"));
                Assert.True(Flag(Stage, "gameLevelFailed"));
                yield return Press(Pad.A);

                // From two lives the failure above and this one leave 0.
                yield return Lose(Stage);
                Assert.Equal(0, game.gameTotalLivesLeft);
                // With no lives left, A on the failed result ends the game: Fiji closes, the menu
                // opens and the saved total is in the table.
                yield return Press(Pad.A);
                Assert.False(Stage.Visible || Stage.Enabled);
                Assert.True(game.sceneMenu.Visible && game.sceneMenu.Enabled);
                Assert.Equal(new[] { 50, 45, 40, 30, 20 }, game.highScores.LoadHighScores().Score);
            }
        }

        [Fact]
        public void HitsAreTestedAgainstTheCrabFrameThatIsDrawn()
        {
            Run(Script);

            IEnumerable Script()
            {
                Crab crab = new Crab(0, 0, true);
                Crabs.Add(crab);
                // flapped picks the frame in steps of ten, 0 to 9 tdCrab4 up to 30 and over
                // tdCrab7; the values test both ends of each step, so 19 gives tdCrab5 and 20
                // gives tdCrab6.
                foreach (int flapped in new[] { 0, 9, 10, 19, 20, 29, 30, 41 })
                {
                    crab.flapped = flapped;
                    string frame = flapped < 10 ? "tdCrab4" : flapped < 20 ? "tdCrab5" : flapped < 30 ? "tdCrab6" : "tdCrab7";
                    // Both sides are typed object, so == compares references: the method must
                    // return the very array of the frame that is drawn.
                    Assert.True(Get(Stage, frame) == Call(Stage, "GetenemyTextureData", 0), "flapped " + flapped);
                }
                // The script runs no frames; it only needs to be an iterator for Run.
                yield break;
            }
        }
    }
}
