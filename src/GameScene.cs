using Microsoft.Xna.Framework;

namespace OperationLanvaVik
{
    /// <summary>
    /// Base of every scene. A scene starts hidden and disabled; the scene before it shows and
    /// enables it.
    /// </summary>
    public class GameScene : DrawableGameComponent
    {
        protected OperationEngine game;

        public GameScene(OperationEngine game)
            : base(game)
        {
            this.game = game;
            Visible = false;
            Enabled = false;
        }
    }
}
