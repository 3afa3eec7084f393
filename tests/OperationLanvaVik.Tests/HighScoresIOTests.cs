using System.IO;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace OperationLanvaVik.Tests
{
    public class HighScoresIOTests : GameTest
    {
        [Fact]
        public void AScoreGoesInBelowTheScoresItDoesNotBeatAndTheLastDrops()
        {
            GameHighScoresIO scores = new GameHighScoresIO(null, new StorageDevice());
            // From the default table 50, 40, 30, 20, 10, 35 goes in below 40 and 40 goes in below
            // the existing 40, each dropping the last entry; 30 then only ties the last 30, so the
            // file stays exactly as it was.
            scores.SaveHighScore(35, "Ann");
            scores.SaveHighScore(40, "Bob");
            string saved = File.ReadAllText(table);
            scores.SaveHighScore(30, "Cy");
            Assert.Equal(saved, File.ReadAllText(table));

            HighScoreData data = new GameHighScoresIO(null, new StorageDevice()).LoadHighScores();
            Assert.Equal(new[] { "Player", "Player", "Bob", "Ann", "Player" }, data.PlayerName);
            Assert.Equal(new[] { 50, 40, 40, 35, 30 }, data.Score);
        }

        [Fact]
        public void AnUnreadableTableGivesOneEmptyEntryAndTheNextSaveReplacesIt()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(table));
            File.WriteAllText(table, "not a table");
            GameHighScoresIO scores = new GameHighScoresIO(null, new StorageDevice());
            HighScoreData data = scores.LoadHighScores();
            // A file that does not parse loads as one entry named NA with score 0.
            Assert.Equal(new[] { "NA" }, data.PlayerName);
            Assert.Equal(new[] { 0 }, data.Score);

            // The failed read leaves the container closed, so a save can open it.
            scores.SaveHighScore(5, "Ann");
            data = new GameHighScoresIO(null, new StorageDevice()).LoadHighScores();
            Assert.Equal(new[] { "Ann" }, data.PlayerName);
            Assert.Equal(new[] { 5 }, data.Score);
        }
    }
}
