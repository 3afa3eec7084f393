/*
 * Shows the saved high-score table over a background picture and returns to the main menu on a
 * fresh B press. Update asks the shared GameHighScoresIO for the table every frame, so a score
 * saved while the scene is open shows up at once. Draw lays out one centered line per row.
 */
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
    public class GameSceneHighScores : GameScene
    {
        int SelectedMenuOption = 0;
        SpriteFont FontTraktor;
        Vector2 FontPos;
        Texture2D tBackground;
        GamePadState lastGamePadState;

        HighScoreData highscores;

        public GameSceneHighScores(OperationEngine game)
            : base(game)
        {

        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            //Load Fonts from Content
            FontTraktor = game.Content.Load<SpriteFont>("Traktor");

            tBackground = game.Content.Load<Texture2D>(@"Game\Scene\Highscore\highscore");

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {

            try
            {
                // This throws while game.highScores is still null because no storage device was
                // chosen. The catch then keeps the previous table, which starts with Count 0, so
                // nothing is listed.
                highscores = game.highScores.LoadHighScores();
            }
            catch
            {
            }


            if (GamePad.GetState(game.GamePadPlayerIndex).IsButtonDown(Buttons.B) &&
            lastGamePadState.IsButtonUp(Buttons.B))
            {
                Visible = false;
                Enabled = false;
                game.sceneMenu.Enabled = true;
                game.sceneMenu.Visible = true;
            }

            lastGamePadState = GamePad.GetState(game.GamePadPlayerIndex);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {

            SpriteBatch spriteBatch = (SpriteBatch)Game.Services.GetService
                (typeof(SpriteBatch));
            spriteBatch.Draw(tBackground, Vector2.Zero, Color.White);
            //Draw Fonts
            for (int i = 0; i < highscores.Count; i++)
            {
                string Highscore = highscores.PlayerName[i] + " " + highscores.Score[i];
                Vector2 FontSize = FontTraktor.MeasureString(Highscore);
                // Rows are spaced by Height/(Count+2) using integer division and start 150 pixels
                // down. In a 1280x720 window with five rows, the step is 720/7 = 102, giving y =
                // 150, 252, 354, 456 and 558 at x = 640.
                Vector2 FontPos = new Vector2(game.Window.ClientBounds.Width / 2,
    game.Window.ClientBounds.Height / (highscores.Count + 2) * i + 150);
                // The origin is half the measured text size, so each line is centered on FontPos.
                spriteBatch.DrawString(FontTraktor, Highscore,
                FontPos, Color.Black, 0f, FontTraktor.MeasureString(Highscore) / 2,
    1.0f, SpriteEffects.None, 0.5f);
            }
            base.Draw(gameTime);
        }
    }
}
