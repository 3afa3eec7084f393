using System;
using System.Collections;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace OperationLanvaVik.Tests
{
    public class MenuTests : GameTest
    {
        int Option()
        {
            return (int)Get(game.sceneMenu, "SelectedMenuOption");
        }

        [Fact]
        public void PadThatPressesATakesControlAndMovesThroughTheOptions()
        {
            Run(Script);

            IEnumerable Script()
            {
                // Before any press the menu has no controller and no table file exists.
                yield return Until(() => game.sceneMenu.Enabled);
                yield return Frames(10);
                Assert.False((bool)Get(game.sceneMenu, "ControllerSelected"));
                Assert.False(File.Exists(table));

                // The first A claims pad one and writes the default table, 50 down to 10, all
                // named Player.
                yield return Press(Pad.A);
                Assert.True((bool)Get(game.sceneMenu, "ControllerSelected"));
                Assert.Equal(PlayerIndex.One, game.GamePadPlayerIndex);
                Assert.Equal(0, Option());
                HighScoreData data = game.highScores.LoadHighScores();
                Assert.Equal(new[] { "Player", "Player", "Player", "Player", "Player" }, data.PlayerName);
                Assert.Equal(new[] { 50, 40, 30, 20, 10 }, data.Score);
                Assert.Contains("<Score>", File.ReadAllText(table));

                // Up from option 0 wraps to 3 and down from 3 wraps to 0, so there are four
                // options.
                yield return Press(Pad.DPadUp);
                Assert.Equal(3, Option());
                yield return Press(Pad.DPadDown);
                Assert.Equal(0, Option());
                yield return Press(Pad.DPadDown);
                Assert.Equal(1, Option());
                // LeftY at 32767 and back to 0 moves the selection from 1 to 2, and -32768 and
                // back moves it to 1: one option for each push.
                Pad.Axis(Pad.LeftY, 32767);
                yield return Frames(3);
                Pad.Axis(Pad.LeftY, 0);
                yield return Frames(3);
                Assert.Equal(2, Option());
                Pad.Axis(Pad.LeftY, -32768);
                yield return Frames(3);
                Pad.Axis(Pad.LeftY, 0);
                yield return Frames(3);
                Assert.Equal(1, Option());
            }
        }

        [Fact]
        public void HelpShowsTheAboutScreenUntilB()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return ToMenu();
                // Two presses down reach option 2, which opens the about screen.
                yield return Press(Pad.DPadDown);
                yield return Press(Pad.DPadDown);
                yield return Press(Pad.A);
                Assert.True(game.sceneAbout.Visible && game.sceneAbout.Enabled);
                Assert.False(game.sceneMenu.Visible || game.sceneMenu.Enabled);

                yield return Press(Pad.B);
                Assert.False(game.sceneAbout.Visible || game.sceneAbout.Enabled);
                Assert.True(game.sceneMenu.Visible && game.sceneMenu.Enabled);
            }
        }

        [Fact]
        public void HighScoresAskForAnAccountInTrialModeAndShowTheTableOtherwise()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Run(Script);
            }
            finally
            {
                Console.SetOut(console);
            }

            IEnumerable Script()
            {
                yield return ToMenu();
                // Option 1 in trial mode writes a message asking for a Live account and stays on
                // the menu.
                yield return Press(Pad.DPadDown);
                yield return Press(Pad.A);
                Assert.Contains("Please use a Live Account", output.ToString());
                Assert.True(game.sceneMenu.Visible && game.sceneMenu.Enabled);
                Assert.False(game.sceneHighScores.Visible);

                // Out of trial mode, A on the same option opens the table.
                Guide.SimulateTrialMode = false;
                yield return Press(Pad.A);
                Assert.True(game.sceneHighScores.Visible && game.sceneHighScores.Enabled);
                Assert.False(game.sceneMenu.Visible);
                HighScoreData shown = (HighScoreData)Get(game.sceneHighScores, "highscores");
                Assert.Equal(new[] { 50, 40, 30, 20, 10 }, shown.Score);

                yield return Press(Pad.B);
                Assert.False(game.sceneHighScores.Visible || game.sceneHighScores.Enabled);
                Assert.True(game.sceneMenu.Visible && game.sceneMenu.Enabled);
            }
        }

        [Fact]
        public void QuitGameEndsTheProgram()
        {
            Run(Script);

            IEnumerable Script()
            {
                yield return ToMenu();
                // Up from option 0 wraps to 3; holding A there must end the program within 60
                // frames, so reaching the throw fails the test.
                yield return Press(Pad.DPadUp);
                Pad.Button(Pad.A, true);
                yield return Frames(60);
                throw new Exception("the game is still running");
            }
        }
    }
}
