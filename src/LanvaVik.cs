namespace OperationLanvaVik
{
    /// <summary>
    /// LanvaVik is a class to store LanvaVik locations that have to be picked up.
    /// </summary>
    class LanvaVik
    {
        /// <summary>
        /// One pickup's position; Vector2 is a value type, so each pickup holds its own copy.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 location = new Microsoft.Xna.Framework.Vector2();

        /// <summary>
        /// Constructor to store LanvaVik location
        /// </summary>
        public LanvaVik(float X, float Y)
        {
            // The functions position is the input position!
            location.X = X;
            location.Y = Y;
        }
    }
}
