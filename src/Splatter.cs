namespace OperationLanvaVik
{
    /// <summary>
    /// Splatter is a class to store splatter.
    /// </summary>
     class Splatter
    {
        /// <summary>
        /// Vector2 is a value type, so each splatter holds its own position.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 location = new Microsoft.Xna.Framework.Vector2();

        /// <summary>
        /// Starts at 50 for every splatter; the constructor sets only the position.
        /// </summary>
        public int duration = 50;

        /// <summary>
        /// Constructor to store the location of the splatter.
        /// </summary>
        public Splatter(float X, float Y)
        {
            // The functions position is the input position!
            location.X = X;
            location.Y = Y;

        }
    }
}
