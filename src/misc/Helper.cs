using System;
using UnityEngine;
using LitJson;
using logic;

namespace misc
{
    /// <summary>
    /// Time, hero-name, colour, timer-text and server-reply helpers. Seconds here count from
    /// 0001-01-01 UTC (DateTime ticks / 10^7), the scale of the free-hero times that Opening stores.
    /// </summary>
    public static class Helper
    {
        static readonly long UnixEpochSec = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks / TimeSpan.TicksPerSecond;

        public static string GetUtcDateTime()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static long GetUtcSec()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
        }

        public static long GetUtcMSec()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public static long GetUtcSecFromUnixTimestamp(long unixSec)
        {
            return unixSec + UnixEpochSec;
        }

        /// <summary>
        /// The hero's key: "DT", "SG" ...
        /// </summary>
        public static string GetHeroName(BaseHero.HeroType heroType)
        {
            return heroType.ToString();
        }

        /// <summary>
        /// NONE for a name that is no hero's.
        /// </summary>
        public static BaseHero.HeroType GetHeroType(string name)
        {
            BaseHero.HeroType heroType;
            if (string.IsNullOrEmpty(name) || !Enum.TryParse(name, false, out heroType) || heroType == BaseHero.HeroType.COUNT)
            {
                return BaseHero.HeroType.NONE;
            }
            return heroType;
        }

        /// <summary>
        /// "ff8000" or "#ff8000" (opaque), or with alpha, "ff8000cc".
        /// </summary>
        public static Color32 ParseHexColor(string hex)
        {
            string s = hex.TrimStart('#');
            uint v = Convert.ToUInt32(s, 16);
            if (s.Length <= 6)
            {
                v = (v << 8) | 0xff;
            }
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public static uint Color32ToUInt(Color32 c)
        {
            return ((uint)c.r << 24) | ((uint)c.g << 16) | ((uint)c.b << 8) | c.a;
        }

        /// <summary>
        /// A wait in words: "10시간 이상", "3시간 5분", "4분 9초" or "9초".
        /// </summary>
        public static string secToText(int sec)
        {
            if (sec >= 36000)
            {
                return Text.timeMoreThanTenHours;
            }
            if (sec >= 3600)
            {
                return string.Format(Text.timeLessThanTenHours, sec / 3600, sec % 3600 / 60);
            }
            if (sec >= 60)
            {
                return string.Format(Text.timeLessThanOneHour, sec / 60, sec % 60);
            }
            return string.Format(Text.timeLessThanOneMin, sec);
        }

        /// <summary>
        /// A count-down: "hh:mm:ss".
        /// </summary>
        public static string secToTimerText(int sec)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", sec / 3600, sec % 3600 / 60, sec % 60);
        }

        /// <summary>
        /// A run's time from hundredths of a second: "mm:ss.cc".
        /// </summary>
        public static string GetTimerTime(int hundredths)
        {
            return string.Format("{0:D2}:{1:D2}.{2:D2}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
        }

        /// <summary>
        /// A server reply's JSON object, or null when the reply is not one.
        /// </summary>
        public static JsonData parseJsonObject(string json)
        {
            try
            {
                JsonData root = JsonMapper.ToObject(new JsonReader(json));
                return (root != null && root.IsObject) ? root : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
