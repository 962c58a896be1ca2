namespace misc
{
    /// <summary>
    /// Sine and cosine of an angle given in ticks: Sin(n) is sin(n * Common.fixedDeltaTime).
    /// build takes the tick of the current tempo.
    /// </summary>
    public static class Math
    {
        static double _tick = 0;

        public static void build()
        {
            _tick = logic.Common.fixedDeltaTime;
        }

        public static float Sin(int n)
        {
            return (float)System.Math.Sin(n * _tick);
        }

        public static float Cos(int n)
        {
            return (float)System.Math.Cos(n * _tick);
        }
    }
}
