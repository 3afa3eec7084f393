namespace OperationLanvaVik
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Disposing after Run returns releases the graphics device and the components.
            using (OperationEngine game = new OperationEngine())
            {
                game.Run();
            }
        }
    }
}
