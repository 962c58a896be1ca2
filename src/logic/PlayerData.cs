/*
 * Stores player progress, currencies, options and bookkeeping values in Unity PlayerPrefs through
 * pairs of static getters and setters. Each key is a version prefix plus a path. Keys with
 * placeholders are filled by string.Format from the caller's names or ids, so each distinct
 * argument gets its own stored value. A getter returns a fixed default when its key has never been
 * written. addTotalLaunchCount drives the main multi-step flow: on the first launch, or whenever
 * the reset flag in Settings is set, it seeds starting resources through resetForTheFirstLaunch
 * and then bumps the launch counter.
 */
namespace logic
{
    /// <summary>
    /// 플레이어의 데이터 정보를 포함하는 클래스
    /// PK : Player Key, LOG : Log Key
    /// </summary>
    public static class PlayerData
    {
        // Version
        static readonly string PKVERSION = "1.3/";



        /// <summary>
        /// Every key starts with PKVERSION, so changing that prefix leaves all earlier saves under
        /// keys that are no longer read, and every getter falls back to its default.
        /// </summary>
        static readonly string PK_SRID = PKVERSION + "Player/SRID";
        static readonly string PK_GOOGLEID = PKVERSION + "Player/GoogleID";
        static readonly string PK_GOOGLEUSERNAME = PKVERSION + "Player/GoogleUserName";
        static readonly string PK_TOTALLAUNCHCOUNT = PKVERSION + "Player/TotalLaunchCount";
        static readonly string PK_HERO = PKVERSION + "Player/Hero";
        /// <summary>
        /// The {0} is filled per call, so PK_OWNEDHERO with name "X" becomes
        /// "1.3/Player/OwnedHero/X" and each hero name has its own flag.
        /// </summary>
        static readonly string PK_OWNEDHERO = PKVERSION + "Player/OwnedHero/{0}";
        static readonly string PK_TOTALPLAYCOUNT = PKVERSION + "Player/TotalPlayCount";
        static readonly string PK_DIAMONDS = PKVERSION + "Player/Diamonds";
        static readonly string PK_VILLAGECOINS = PKVERSION + "Player/VillageCoins";
        static readonly string PK_HEARTS = PKVERSION + "Player/Hearts";
        static readonly string PK_HIGHSCORE = PKVERSION + "Player/HighScore";
        static readonly string PK_BOOSTAMOUNT = PKVERSION + "Player/Boost/{0}/Amount";
        /// <summary>
        /// Two placeholders, cycle then day, give each day of each attendance cycle its own reward
        /// flag.
        /// </summary>
        static readonly string PK_ATTENDNEEDREWARD = PKVERSION + "Player/Attend/{0}/{1}/NeedReward";
        static readonly string PK_TREELASTADDEDTIME = PKVERSION + "Village/TreeLastAddedTime";
        static readonly string PK_TREEHEARTS = PKVERSION + "Village/TreeHearts";
        static readonly string PK_OPTIONLEFTHAND = PKVERSION + "Option/LeftHand";
        static readonly string PK_OPTIONMUSIC = PKVERSION + "Option/Music";
        static readonly string PK_OPTIONSOUND = PKVERSION + "Option/Sound";
        static readonly string PK_OPTIONRECORD = PKVERSION + "Option/Record";
        /// <summary>
        /// The generic time, string and int slots live under separate paths, so setTime("a"),
        /// setString("a") and setInt("a") never share a key.
        /// </summary>
        static readonly string PK_SYSTEMTIME = PKVERSION + "System/Time/{0}";
        static readonly string PK_SYSTEMSTRING = PKVERSION + "System/String/{0}";
        static readonly string PK_SYSTEMINT = PKVERSION + "System/Int/{0}";
        static readonly string PK_PLAYHEARTSCOUNT = PKVERSION + "System/PlayHeartsCount";
        static readonly string PK_BLUEHEARTS = PKVERSION + "System/BlueHeart/{0}";
        static readonly string PK_INFINITEPLAYHEARTS = PKVERSION + "System/InfinitePlayHearts";
        static readonly string PK_PLAYHEARTSREFILLSTARTTIME = PKVERSION + "System/PlayHeartsRefillStartTime";
        static readonly string PK_PLAYHEARTSREFILLINGNOW = PKVERSION + "System/PlayHeartsRefillingNow";
        /// <summary>
        /// The first placeholder takes either a numeric timestamp or a notice string, depending on
        /// which overload is called.
        /// </summary>
        static readonly string PK_NOTICEVALUES = PKVERSION + "System/Notice/{0}/{1}";
        static readonly string PK_LASTPLAYEDCHAPTERINDEX = PKVERSION + "Player/LastPlayedChapterIndex";
        static readonly string PK_CHAPTERVALUES = PKVERSION + "Player/Chapter/{0}/{1}";
        /// <summary>
        /// Stage keys add a third segment to the chapter pattern, so chapter (c, s) maps to
        /// ".../Chapter/c/s" and stage (c, s, n) maps to ".../Chapter/c/s/n", which are distinct
        /// keys.
        /// </summary>
        static readonly string PK_STAGEVALUES = PKVERSION + "Player/Chapter/{0}/{1}/{2}";
        static readonly string PK_ACHIEVEMENT_UNLOCK = PKVERSION + "Player/Achievement/{0}";
        
        static readonly string PK_SUMOFSTARS = PKVERSION + "Statistics/SumOfStars";
        static readonly string PK_MAXCOINS = PKVERSION + "Statistics/MaxCoins";

        static readonly string PK_ADNETWORKSCOUNT = PKVERSION + "System/AdNetworksCount/{0}/{1}";
        static readonly string PK_ADNETWORKPORTION = PKVERSION + "System/AdNetworkPortion/{0}";

        static readonly string PK_COLLECTEDITEMS = PKVERSION + "CLTD/I/{0}";
        static readonly string PK_COLLECTEDMONSTERS = PKVERSION + "CLTD/M/{0}";
        static readonly string PK_HARDSTAGES = PKVERSION + "System/HardStages";
        static readonly string PK_SYSTEMSETTINGS = PKVERSION + "System/Settings/{0}";


        static readonly string PK_DAILYCONTESTSTR = PKVERSION + "System/DailyContest/Str/{0}";
        static readonly string PK_DAILYCONTESTEACHVALUE = PKVERSION + "System/DailyContest/{0}/{1}";
        static readonly string PK_DAILYCONTESTINT = PKVERSION + "System/DailyContest/Int/{0}";


        // 앱 온라인 상에서의 유니크 KEY
        public static string getSRID()
        {
            // PlayerPrefs.GetString returns an empty string for a missing key, so the emptiness
            // check is what detects a first call.
            string srid = UnityEngine.PlayerPrefs.GetString(PK_SRID);
            if (!string.IsNullOrEmpty(srid))
                return srid;
            // A new GUID is made only when none is stored, and it is persisted right away, so
            // every later call returns the same id.
            srid = System.Guid.NewGuid().ToString();
            UnityEngine.PlayerPrefs.SetString(PK_SRID, srid);
            return srid;
        }
        // 어드민에 표출되는 UserID 관리.
        public static void setGoogleID(string googleID)
        {
            UnityEngine.PlayerPrefs.SetString(PK_GOOGLEID, googleID);
        }
        public static string getGoogleID()
        {
            // The default is the literal text "(null)", not a null reference, so callers always
            // get a printable string.
            return UnityEngine.PlayerPrefs.GetString(PK_GOOGLEID, "(null)");
        }

        // 어드민에 표출되는 UserID 관리.
        public static void setGoogleUserName(string userName)
        {
            UnityEngine.PlayerPrefs.SetString(PK_GOOGLEUSERNAME, userName);
        }
        public static string getGoogleUserName()
        {
            // Until a name is set, the getter returns Text.defaultUserName.
            return UnityEngine.PlayerPrefs.GetString(PK_GOOGLEUSERNAME, Text.defaultUserName);
        }


        // 앱 실행횟수
        public static void addTotalLaunchCount()
        {
            int count = getTotalLaunchCount();
            // A count of 0 means the key was never written. The reset flag from Settings is passed
            // as the hard argument, so a forced reset overwrites balances instead of adding to
            // them.
            if (count == 0 || Settings.resetForTheFirstLaunch)
            {
                resetForTheFirstLaunch(Settings.resetForTheFirstLaunch);
            }
            // The count is written after the reset. On a fresh install the stored 0 triggers the
            // reset and then 1 is written; the next launch reads 1, skips the reset, and writes 2.
            UnityEngine.PlayerPrefs.SetInt(PK_TOTALLAUNCHCOUNT, count + 1);
        }
        // 앱 실행횟수
        public static int getTotalLaunchCount()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_TOTALLAUNCHCOUNT, 0);
        }

        // 캐릭터
        public static void setHero(int hero)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_HERO, hero);
        }
        public static int getHero()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_HERO, 0);
        }
        public static void setOwnedHero(string name, bool isOwned)
        {
            // The flag is stored as int 1 or 0, because PlayerPrefs has no bool type.
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_OWNEDHERO, name), isOwned ? 1 : 0);
        }
        public static bool getOwnedHero(string name)
        {
            // Only a stored value of exactly 1 counts as owned. A missing key reads as 0, which is
            // false.
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_OWNEDHERO, name), 0) == 1;
        }

        // 재생횟수
        public static void addTotalPlayCount()
        {
            // This is a read-modify-write increment built on the getter's default of 0.
            UnityEngine.PlayerPrefs.SetInt(PK_TOTALPLAYCOUNT, getTotalPlayCount() + 1);
        }
        // 재생횟수
        public static int getTotalPlayCount()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_TOTALPLAYCOUNT, 0);
        }

        // 유료 재화
        public static void setDiamonds(int diamonds)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_DIAMONDS, diamonds);
        }
        public static int getDiamonds()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_DIAMONDS, 0);
        }

        public static void setVillageCoins(int coins)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_VILLAGECOINS, coins);
        }
        public static int getVillageCoins()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_VILLAGECOINS, 0);
        }

        // 하트 3칸 짜리
        public static void setHearts(int hearts)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_HEARTS, hearts);
        }
        public static int getHearts()
        {
            // Until it is set, the heart count defaults to Common.heroStartLife.
            return UnityEngine.PlayerPrefs.GetInt(PK_HEARTS, Common.heroStartLife);
        }

        // 하이스코어
        public static void setHighscore(int highscore)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_HIGHSCORE, highscore);
        }
        public static int getHighscore()
        {
            // An unset highscore reads as Common.minimumHighScore, not 0.
            return UnityEngine.PlayerPrefs.GetInt(PK_HIGHSCORE, Common.minimumHighScore);
        }

        // 부스트 보유량
        public static void setBoostAmount(string name, int count)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_BOOSTAMOUNT, name), count);
        }
        public static int getBoostAmount(string name)
        {
            // An unset boost reads as Common.InitialBoostAmount, which is the same amount
            // resetForTheFirstLaunch writes for two of the boosts.
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_BOOSTAMOUNT, name), (int)Common.InitialBoostAmount);
        }

        // 출석 보상
        public static void setAttendNeedReward(int cycle, int day, bool needReward)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_ATTENDNEEDREWARD, cycle, day), needReward ? 1 : 0);
        }
        public static bool getAttendNeedReward(int cycle, int day)
        {
            // The default is 1, so any cycle and day never written reports that a reward is due.
            // Only an explicit false stores 0.
            return 1 == UnityEngine.PlayerPrefs.GetInt(string.Format(PK_ATTENDNEEDREWARD, cycle, day), 1);
        }


        // 나무
        public static void setTreeLastAddedTime(long secTime)
        {
            // PlayerPrefs stores only int, float and string, so the 64-bit seconds value is kept
            // as a decimal string to avoid 32-bit truncation.
            UnityEngine.PlayerPrefs.SetString(PK_TREELASTADDEDTIME, string.Empty + secTime);
        }
        public static long getTreeLastAddedTime()
        {
            // An unset key parses "0" and returns 0. A stored string that is not an integer makes
            // Convert.ToInt64 throw.
            return System.Convert.ToInt64(UnityEngine.PlayerPrefs.GetString(PK_TREELASTADDEDTIME, "0"));
        }
        public static void setTreeHearts(int treeHearts)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_TREEHEARTS, treeHearts);
        }
        public static int getTreeHearts()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_TREEHEARTS, 0);
        }

        // 옵션 - 왼손모드
        public static void setOptionLeftHand(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_OPTIONLEFTHAND, value);
        }
        public static int getOptionLeftHand()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_OPTIONLEFTHAND, 0);
        }

        // 옵션 - 음악
        public static void setOptionMusic(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_OPTIONMUSIC, value);
        }
        public static int getOptionMusic()
        {
            // Music and sound default to on (1), while left-hand mode and record default to 0.
            return UnityEngine.PlayerPrefs.GetInt(PK_OPTIONMUSIC, 1);
        }

        // 옵션 - 효과음
        public static void setOptionSound(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_OPTIONSOUND, value);
        }
        public static int getOptionSound()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_OPTIONSOUND, 1);
        }

        // 옵션 - Record
        public static void setOptionRecord(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_OPTIONRECORD, value);
        }
        public static int getOptionRecord()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_OPTIONRECORD, 0);
        }

        // 시스템 시간들
        public static void setTime(string name, long secTime)
        {
            // The named time uses the same decimal-string encoding as the tree time, so reads
            // follow the same parse and throw rules.
            UnityEngine.PlayerPrefs.SetString(string.Format(PK_SYSTEMTIME, name), string.Empty + secTime);
        }

        public static long getTime(string name)
        {
            return System.Convert.ToInt64(UnityEngine.PlayerPrefs.GetString(string.Format(PK_SYSTEMTIME, name), "0"));
        }
        public static void setString(string name, string str)
        {
            UnityEngine.PlayerPrefs.SetString(string.Format(PK_SYSTEMSTRING, name), str);
        }

        public static string getString(string name)
        {
            // An unset string slot returns the empty string.
            return UnityEngine.PlayerPrefs.GetString(string.Format(PK_SYSTEMSTRING, name), string.Empty);
        }
        public static void setInt(string name, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_SYSTEMINT, name), value);
        }

        public static int getInt(string name)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_SYSTEMINT, name), 0);
        }


        // 플레이 하트
        public static void setPlayHeartsCount(int playHearts)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_PLAYHEARTSCOUNT, playHearts);
        }
        public static int getPlayHeartsCount()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_PLAYHEARTSCOUNT, 0);
        }

        public static void setBlueHeart(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_BLUEHEARTS, key), value);
        }
        public static int getBlueHeart(string key)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_BLUEHEARTS, key), 0);
        }

        public static void setInfinitePlayHearts(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_INFINITEPLAYHEARTS, value);
        }
        public static int getInfinitePlayHearts()
        {
            // An unset value reads as 999. resetForTheFirstLaunch writes 0, so 999 appears only
            // while that reset has not run.
            return UnityEngine.PlayerPrefs.GetInt(PK_INFINITEPLAYHEARTS, 999);
        }
        public static void setPlayHeartsRefillStartTime(long secTime)
        {
            UnityEngine.PlayerPrefs.SetString(PK_PLAYHEARTSREFILLSTARTTIME, string.Empty + secTime);
        }

        public static long getPlayHeartsRefillStartTime()
        {
            // The refill start time is parsed back from its decimal string, and an unset value
            // gives 0.
            return System.Convert.ToInt64(UnityEngine.PlayerPrefs.GetString(PK_PLAYHEARTSREFILLSTARTTIME, "0"));
        }
        public static void setPlayHeartsRefillingNow(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_PLAYHEARTSREFILLINGNOW, value);
        }
        public static int getPlayHeartsRefillingNow()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_PLAYHEARTSREFILLINGNOW, 0);
        }

        public static void setNoticeValue(long timestamp, string name, int value)
        {
            // The long timestamp is formatted as decimal digits, so (1500, n) here and ("1500", n)
            // in the string overload address the same key.
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_NOTICEVALUES, timestamp, name), value);
        }
        public static int getNoticeValue(long timestamp, string name)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_NOTICEVALUES, timestamp, name), 0);
        }
        public static void setNoticeValue(string notice, string name, int value)
        {
            // Same key pattern as the timestamp overload, with the notice text used directly as
            // the first segment.
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_NOTICEVALUES, notice, name), value);
        }
        public static int getNoticeValue(string notice, string name)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_NOTICEVALUES, notice, name), 0);
        }


        public static void setLastPlayedChapterIndex(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_LASTPLAYEDCHAPTERINDEX, value);
        }
        public static int getLastPlayedChapterIndex()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_LASTPLAYEDCHAPTERINDEX, 0);
        }

        public static void setChapterValue(string chapterId, string name, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_CHAPTERVALUES, chapterId, name), value);
        }
        public static int getChapterValue(string chapterId, string name)
        {
            // Unset chapter values read as 0.
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_CHAPTERVALUES, chapterId, name), 0);
        }

        public static void setStageValue(string chapterId, string stageId, string name, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_STAGEVALUES, chapterId, stageId, name), value);
        }
        public static int getStageValue(string chapterId, string stageId, string name)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_STAGEVALUES, chapterId, stageId, name), 0);
        }

        public static void setStageStringValue(string chapterId, string stageId, string name, string value)
        {
            // String stage values use the same key template as the int stage values, so both
            // overloads called with the same chapter, stage and name target one key.
            UnityEngine.PlayerPrefs.SetString(string.Format(PK_STAGEVALUES, chapterId, stageId, name), value);
        }
        public static string getStageStringValue(string chapterId, string stageId, string name)
        {
            return UnityEngine.PlayerPrefs.GetString(string.Format(PK_STAGEVALUES, chapterId, stageId, name), string.Empty);
        }

        public static void setAchievementUnlock(string achievementID, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_ACHIEVEMENT_UNLOCK, achievementID), value);
        }
        public static int getAchievementUnlock(string achievementID)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_ACHIEVEMENT_UNLOCK, achievementID), 0);
        }


        public static bool updateSumOfStars(int value)
        {
            // The stored sum acts as a high-water mark and is written only when the new value is
            // strictly higher. With 40 stored, passing 40 returns false and passing 41 stores 41
            // and returns true.
            if (getSumOfStars() >= value)
            {
                return false;
            }
            else
            {
                setSumOfStars(value);
                return true;
            }
        }
        /// <summary>
        /// The setter is private, so outside callers can only raise the value through
        /// updateSumOfStars. resetForTheFirstLaunch uses it to zero the value.
        /// </summary>
        static void setSumOfStars(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_SUMOFSTARS, value);
        }
        public static int getSumOfStars()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_SUMOFSTARS, 0);
        }
        public static bool updateMaxCoins(int value)
        {
            // Max coins follow the same strictly-greater rule and return true only when a new
            // maximum is stored.
            if (getMaxCoins() >= value)
            {
                return false;
            }
            else
            {
                setMaxCoins(value);
                return true;
            }
        }
        static void setMaxCoins(int value)
        {
            UnityEngine.PlayerPrefs.SetInt(PK_MAXCOINS, value);
        }
        public static int getMaxCoins()
        {
            return UnityEngine.PlayerPrefs.GetInt(PK_MAXCOINS, 0);
        }


        // 광고 네트워크 PMS 확률
        public static void setAdNetworksCount(string network, string type, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_ADNETWORKSCOUNT, network, type), value);
        }
        public static void AddOneToAdNetworksCount(string network, string type)
        {
            // Each call adds 1 to the stored count, starting from 0 for an unseen network and
            // type.
            setAdNetworksCount(network, type, getAdNetworksCount(network, type) + 1);
        }
        public static int getAdNetworksCount(string network, string type)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_ADNETWORKSCOUNT, network, type), 0);
        }
        public static void setAdNetworkPortion(string network, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_ADNETWORKPORTION, network), value);
        }
        public static int getAdNetworkPortion(string network)
        {
            // An unseen network reads a portion of 1, not 0.
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_ADNETWORKPORTION, network), 1);
        }

        // 도감류
        static void setCollectedItems(string name, int count)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_COLLECTEDITEMS, name), count);
        }
        public static int getCollectedItems(string name)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_COLLECTEDITEMS, name), 0);
        }


        public static void addCollectedItems(string name, int count)
        {
            var key = string.Format(PK_COLLECTEDITEMS, name);
            // The count is added to the stored total, which starts at 0 when missing. A negative
            // count lowers the total, and nothing clamps it.
            UnityEngine.PlayerPrefs.SetInt(key, UnityEngine.PlayerPrefs.GetInt(key, 0) + count);
        }

        static void setCollectedMonsters(string name, int count)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_COLLECTEDMONSTERS, name), count);
        }
        public static int getCollectedMonsters(string name)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_COLLECTEDMONSTERS, name), 0);
        }

        public static void addCollectedMonsters(string name, int count)
        {
            var key = string.Format(PK_COLLECTEDMONSTERS, name);
            // Monster counts use the same additive update under their own key path.
            UnityEngine.PlayerPrefs.SetInt(key, UnityEngine.PlayerPrefs.GetInt(key, 0) + count);
        }

        public static void setHardStages(string json)
        {
            UnityEngine.PlayerPrefs.SetString(PK_HARDSTAGES, json);
        }

        public static string getHardStages()
        {
            // The default "[]" is an empty JSON array, so a parser gets valid input before
            // anything is saved.
            return UnityEngine.PlayerPrefs.GetString(PK_HARDSTAGES, "[]");
        }

        static void resetForTheFirstLaunch(bool hard = false)
        {
            // With hard true, diamonds are overwritten with the initial amount; otherwise the
            // initial amount is added to the stored balance. With 5 stored diamonds, a soft reset
            // stores InitialDiamonds + 5 and a hard reset stores InitialDiamonds.
            PlayerData.setDiamonds((int)Common.InitialDiamonds + (hard ? 0 : getDiamonds()));
            // A soft reset keeps the village coins, and a hard reset zeroes them.
            PlayerData.setVillageCoins(hard ? 0 : getVillageCoins());
            // Play hearts follow the same add-or-overwrite rule as diamonds.
            PlayerData.setPlayHeartsCount((int)Common.InitialPlayHearts + (hard ? 0 : getPlayHeartsCount()));
            // The boosts at Names indices 2 and 3 are overwritten with the initial amount in both
            // modes, not added to.
            PlayerData.setBoostAmount(logic.Boosts.Names[2], (int)Common.InitialBoostAmount);
            PlayerData.setBoostAmount(logic.Boosts.Names[3], (int)Common.InitialBoostAmount);
            // The refill and infinite-hearts values are cleared, so the 999 default of
            // getInfinitePlayHearts no longer applies.
            PlayerData.setPlayHeartsRefillingNow(0);
            PlayerData.setInfinitePlayHearts(0);
            
            // Hero types 1 through 13 are marked unowned. Type 0 is left untouched, and setHero(0)
            // below selects it.
            for (int i = 1; i < 14; i++)
            {
                string key = misc.Helper.GetHeroName((BaseHero.HeroType)i);
                setOwnedHero(key, false);
            }

            PlayerData.setHero(0);
            // The statistics are zeroed through the private setters, bypassing the update rule
            // that only allows them to rise.
            setSumOfStars(0);
            setMaxCoins(0);

            // The values are read back after the writes, so analytics receives the final heart and
            // diamond counts.
            AnalyticsManager.newResourceEventNewUser(getPlayHeartsCount(), getDiamonds());
        }
        public static void setSettings(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_SYSTEMSETTINGS, key), value);
        }
        public static int getSettings(string key)
        {
            // Unset settings read as 0.
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_SYSTEMSETTINGS, key), 0);
        }

        public static void setDailyContest(string key, string value)
        {
            UnityEngine.PlayerPrefs.SetString(string.Format(PK_DAILYCONTESTSTR, key), value);
        }
        public static string getDailyContest(string key)
        {
            // Like getGoogleID, an unset entry returns the literal text "(null)".
            return UnityEngine.PlayerPrefs.GetString(string.Format(PK_DAILYCONTESTSTR, key), "(null)");
        }

        public static void setDailyContestEachValue(string gradeTS, string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_DAILYCONTESTEACHVALUE, gradeTS, key), value);
        }
        public static int getDailyContestEachValue(string gradeTS, string key)
        {
            // Values are keyed first by gradeTS and then by key, and unset values read as 0.
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_DAILYCONTESTEACHVALUE, gradeTS, key), 0);
        }

        public static void setDailyContestInt(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(string.Format(PK_DAILYCONTESTINT, key), value);
        }
        public static int getDailyContestInt(string key)
        {
            return UnityEngine.PlayerPrefs.GetInt(string.Format(PK_DAILYCONTESTINT, key), 0);
        }
    }
}
