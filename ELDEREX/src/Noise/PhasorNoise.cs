namespace ELDEREX.Noise
{
    /// <summary>
    /// Has no members and does nothing yet.
    /// </summary>
    internal class PhasorNoise
    {
        public PhasorNoise()
        {
        }
    }
}
