using UnityEngine;

namespace logic
{
    /// <summary>
    /// The app's version, "major.minor.patch", against the newest one that the content server
    /// names: a newer major must be installed, a newer minor should be, a newer patch is news.
    /// </summary>
    public class Version
    {
        public enum CheckResult { NO_UPDATE, JUST_NOTIFY, NEED_UPDATE, FORCE_UPDATE }

        int[] _parts = new int[3];

        public void resetFromSystem()
        {
            _parts = parse(Application.version) ?? new int[3];
        }

        /// <summary>
        /// An unreadable version asks for nothing.
        /// </summary>
        public CheckResult check(string latest)
        {
            int[] server = parse(latest);
            if (server == null) {
                return CheckResult.NO_UPDATE;
            }
            for (int i = 0; i < 3; ++i) {
                if (server[i] < _parts[i]) {
                    return CheckResult.NO_UPDATE;
                }
                if (server[i] > _parts[i]) {
                    return i == 0 ? CheckResult.FORCE_UPDATE : (i == 1 ? CheckResult.NEED_UPDATE : CheckResult.JUST_NOTIFY);
                }
            }
            return CheckResult.NO_UPDATE;
        }

        static int[] parse(string version)
        {
            if (version == null) {
                return null;
            }
            string[] items = version.Trim().Split('.');
            if (items.Length > 3) {
                return null;
            }
            int[] parts = new int[3];
            for (int i = 0; i < items.Length; ++i) {
                if (!int.TryParse(items[i], out parts[i]) || parts[i] < 0) {
                    return null;
                }
            }
            return parts;
        }
    }
}
