/*
 * Static debug switches that are all false except infiniteDurability.
 */
namespace logic
{
    public static class Settings
    {
        public static bool infinitePower = false;
        public static bool infiniteHearts = false;
        public static bool magnetField = false;
        public static bool unlockAll = false;
        public static bool infiniteRefillHearts = false;
        public static bool stageTest = false;
        /// <summary>
        /// PlayerData.addTotalLaunchCount reads this flag. When it is true, every launch runs a
        /// hard reset that overwrites balances instead of adding to them.
        /// </summary>
        public static bool resetForTheFirstLaunch = false;

        public static bool deleteStageData = false;
        public static bool changeHero = false;
        public static bool invincibleMode = false;
        public static bool superSpeed = false;
        public static bool unlimitedDoubleJump = false;
        public static bool easyChapterClear = false;

        public static bool infiniteDurability = true;
    }
}
