/*
 * Keeps a high-score table in memory and mirrors it to an XML file on the storage device passed to
 * the constructor. The constructor seeds a five-row default table and saves it when the file does
 * not exist yet. Otherwise it loads the file. SaveHighScore inserts a new score into the in-memory
 * table and rewrites the file, and LoadHighScores rereads it. Storage and XML failures are
 * swallowed, so callers never see an exception and keep whatever table is still in memory.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace OperationLanvaVik
{
    /// <summary>
    /// Keeps the high-score table in OLanvaVikHS.xml inside the "OperationLanvaVik" container on
    /// the chosen device. Each save or load opens and disposes the container itself.
    /// </summary>
    public class GameHighScoresIO : Microsoft.Xna.Framework.GameComponent
    {
        /// <summary>
        /// The device is fixed at construction. The container field is reopened by each save or
        /// load and is only usable between that open and its Dispose.
        /// </summary>
        private StorageDevice localStorage;
        private StorageContainer localStorageContainer;
        /// <summary>
        /// This is the table shared by all methods: SaveHighScores writes it, LoadHighScores
        /// replaces it and SaveHighScore edits it in place. Until a load or the default seeding
        /// succeeds, it is the struct's default, with Count 0 and null arrays.
        /// </summary>
        HighScoreData data;

        public GameHighScoresIO(Microsoft.Xna.Framework.Game game, StorageDevice TheStorageDevice)
            : base(game)
        {
            localStorage = TheStorageDevice;
            try
            {
                // With no device or a disconnected one, nothing is set up and data stays at its
                // default, so SaveHighScore finds no row to insert into.
                if (localStorage != null && localStorage.IsConnected)
                {
                    localStorageContainer = localStorage.OpenContainer("OperationLanvaVik");
                    try
                    {
                        string fileName = Path.Combine(localStorageContainer.Path, "OLanvaVikHS.xml");

                        // On the first run on this device, the defaults are saved at once so that
                        // later loads find a file.
                        if (!File.Exists(fileName))
                        {
                            //Create Dummy HighScore
                            data = new HighScoreData(5);
                            // Rows are kept in descending score order, which SaveHighScore relies
                            // on when it looks for the first lower score.
                            data.PlayerName[0] = "Player";
                            data.Score[0] = 50;
                            data.PlayerName[1] = "Player";
                            data.Score[1] = 40;
                            data.PlayerName[2] = "Player";
                            data.Score[2] = 30;
                            data.PlayerName[3] = "Player";
                            data.Score[3] = 20;
                            data.PlayerName[4] = "Player";
                            data.Score[4] = 10;

                            //Dispose of the open container before setting up highscores
                            localStorageContainer.Dispose();
                            //Save Highscores into File
                            SaveHighScores();
                        }
                        else
                        {
                            //Dispose of the open container before setting up highscores
                            localStorageContainer.Dispose();
                            // Reads the saved table into data; the return value is not needed
                            // here.
                            LoadHighScores();
                        }
                    }
                    catch
                    {
                    }

                }

            }
            catch
            {
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public void SaveHighScores()
        {
            try
            {
                if (localStorage != null && localStorage.IsConnected)
                {
                    localStorageContainer = localStorage.OpenContainer("OperationLanvaVik");

                    try
                    {
                        string fileName = Path.Combine(localStorageContainer.Path, "OLanvaVikHS.xml");

                        // FileMode.Create overwrites any existing file, so the whole table is
                        // rewritten each time instead of appended.
                        FileStream hsFile = File.Open(fileName, FileMode.Create);

                        try
                        {
                            XmlSerializer xmlHSData = new XmlSerializer(typeof(HighScoreData));

                            xmlHSData.Serialize(hsFile, data);
                        }
                        finally
                        {
                            hsFile.Close();
                        }
                    }
                    finally
                    {
                        // Disposed even if writing fails, so the container can be opened again.
                        localStorageContainer.Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        public HighScoreData LoadHighScores()
        {
            try
            {
                if (localStorage != null && localStorage.IsConnected)
                {
                    localStorageContainer = localStorage.OpenContainer("OperationLanvaVik");

                    try
                    {
                        string fileName = Path.Combine(localStorageContainer.Path, "OLanvaVikHS.xml");

                        FileStream hsFile = File.OpenRead(fileName);

                        try
                        {
                            XmlSerializer xmlHSData = new XmlSerializer(typeof(HighScoreData));

                            // Replaces the in-memory table, including its Count, with whatever the
                            // file holds.
                            data = (HighScoreData)xmlHSData.Deserialize(hsFile);
                        }
                        finally
                        {
                            hsFile.Close();
                        }
                    }
                    finally
                    {
                        // Disposed even if opening or reading the file fails, so it opens again.
                        localStorageContainer.Dispose();
                    }

                    return data;
                }
                else
                {
                    //Create Dummy HighScore
                    data = new HighScoreData(1);
                    // The one-row table also replaces data, so a later SaveHighScore works against
                    // this single row until a load succeeds.
                    data.PlayerName[0] = "NA";
                    data.Score[0] = 0;

                    return data;
                }
            }
            catch (Exception)
            {
                // On any read or parse failure, the last table held in memory is returned if it
                // has rows, so a missing or damaged file does not wipe scores already held.
                // Otherwise the same one-row placeholder is used.
                if (data.Count > 0)
                {
                    return data;
                }
                else
                {
                    //Create Dummy HighScore
                    data = new HighScoreData(1);
                    data.PlayerName[0] = "NA";
                    data.Score[0] = 0;

                    return data;
                }
            }
        }

        public void SaveHighScore(int Score, string PlayerName)
        {
            try
            {
                int Place = -1;
                // Finds the first row whose score is strictly lower, so a tie ranks below the
                // existing equal score. With 50, 40, 30, 20, 10 and a score of 35, Place becomes
                // 2.
                for (int i = 0; i < data.Count; i++)
                {
                    if (Score > data.Score[i])
                    {
                        Place = i;
                        break;
                    }                   
                }

                // Place stays -1 when the score beats no row (10 or less in the example) or the
                // table is empty, and then nothing changes or is saved.
                if (Place > -1)
                {
                    // Rows are shifted from the bottom up so that none is overwritten before it is
                    // copied, and the last row falls off. In the example, row 4 takes 20 and row 3
                    // takes 30, then row 2 gets 35, giving 50, 40, 35, 30, 20.
                    for (int i = (data.Count) - 1; i > Place; i--)
                    {
                        data.PlayerName[i] = data.PlayerName[i - 1];
                        data.Score[i] = data.Score[i - 1];
                    }

                    data.PlayerName[Place] = PlayerName;
                    data.Score[Place] = Score;

                    // Only a changed table is written back.
                    SaveHighScores();
                }
            }
            catch 
            {
            }
        }
    }

    /// <summary>
    /// XmlSerializer writes these public fields. Count is stored beside the arrays and is what the
    /// insertion loop and the high-score scene use as the row count.
    /// </summary>
    [Serializable]
    public struct HighScoreData
    {
        // Store an array of the players names:
        public string[] PlayerName;

        // Store an array of the highscores
        public int[] Score;

        // Store the number of highscores stored
        public int Count;

        // This constructor is creating an array with 'count' number of
        // names and scores
        public HighScoreData(int count)
        {
            // Both arrays get the same length as Count, which the insertion and drawing loops
            // assume.
            PlayerName = new string[count];
            Score = new int[count];
            Count = count;
        }
    }

}
