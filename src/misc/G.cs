namespace misc
{
    /// <summary>
    /// Globals: the one random source that is not a scene's own.
    /// </summary>
    public static class G
    {
        public static System.Random random = new System.Random();
    }
}
