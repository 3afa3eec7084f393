/*
 * Checks how the game starts: the splash intro shows first and gives way to the menu no sooner
 * than three seconds, while an Escape key press ends the intro before three seconds pass.
 */
using System.Collections;
using System.Diagnostics;
using Xunit;

namespace OperationLanvaVik.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void IntroPlaysThenMenuShows()
        {
            Stopwatch clock = Stopwatch.StartNew();
            Run(Script);

            IEnumerable Script()
            {
                yield return Frames(2);
                Assert.True(game.sceneSplash.Visible && game.sceneSplash.Enabled);
                Assert.False(game.sceneMenu.Visible);
                yield return Until(() => game.sceneMenu.Enabled);
                // The clock started before Run, so this lower bound includes game startup as well
                // as the intro.
                Assert.True(clock.Elapsed.TotalSeconds >= 3);
                Assert.True(game.sceneMenu.Visible);
                Assert.False(game.sceneSplash.Visible || game.sceneSplash.Enabled);
            }
        }

        [Fact]
        public void EscapeSkipsTheIntro()
        {
            Stopwatch clock = Stopwatch.StartNew();
            Run(Script);

            IEnumerable Script()
            {
                yield return Frames(2);
                // Key code 27 stays held down until the menu is enabled and is only released after
                // that.
                Pad.Key(27, true);
                yield return Until(() => game.sceneMenu.Enabled);
                Pad.Key(27, false);
                // The same clock as in the intro test, now bounding from above, shows that the key
                // cut the intro short.
                Assert.True(clock.Elapsed.TotalSeconds < 3);
                Assert.True(game.sceneMenu.Visible);
                Assert.False(game.sceneSplash.Visible || game.sceneSplash.Enabled);
            }
        }
    }
}
