/*
 * Shows a static about picture and returns to the main menu when B is pressed on the player's
 * gamepad. Update only swaps which scene is enabled and visible, and Draw paints the background at
 * the top-left corner through the shared SpriteBatch.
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
    public class GameSceneAbout : GameScene
    {
        int SelectedMenuOption = 0;
        SpriteFont FontTraktor;
        Vector2 FontPos;
        Texture2D tBackground;
        GamePadState lastGamePadState;

        public GameSceneAbout(OperationEngine game)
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

            tBackground = game.Content.Load<Texture2D>(@"Game\Scene\About\about");

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Reacts only on the frame when B goes from up to down, compared with the state saved
            // at the end of the previous Update, so holding B does not fire again.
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
            // This is drawn inside the Begin/End pair that OperationEngine.Draw wraps around all
            // scenes.
            spriteBatch.Draw(tBackground, Vector2.Zero, Color.White);
            base.Draw(gameTime);
        }
    }
}
