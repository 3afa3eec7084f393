// Stand-in for XNA 3.1's SpriteBlendMode and SpriteBatch.Begin(SpriteBlendMode), which MonoGame
// (XNA 4 API) lacks. Begin hands on to MonoGame's Begin with the matching BlendState.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        AlphaBlend
    }

    public static class SpriteBlendModeExtensions
    {
        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        }
    }
}
