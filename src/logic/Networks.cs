/*
 * Sends the game's server calls as Unity coroutines. Each public method only starts a matching crt
 * coroutine on ManagerScript.This and returns at once, so results arrive later through callbacks
 * or through updates to caches such as StageRankCache, AttendanceBookCache and DailyContestCache.
 * The version, settings and asset-bundle requests read from Common.cdnServer; the others go to
 * Common.basicAPIServer with the shared _header, most of them posting a hand-built UTF-8 JSON
 * body. A coroutine runs up to its first yield inside StartCoroutine, so PlayerData values are
 * read at the moment of the public call. On a WWW error no coroutine calls back, and most only
 * log, so callers must not rely on a callback ever arriving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using LitJson;

namespace logic
{
    public class Networks
    {
        /// <summary>
        /// Holds the single instance built by Instance(). It stays null until the first call.
        /// </summary>
        public static Networks _instance = null;

        /// <summary>
        /// These request headers go with every basicAPIServer call. The constructor fills them
        /// once, and all coroutines share them.
        /// </summary>
        Dictionary<string, string> _header = new Dictionary<string, string>();

        /// <summary>
        /// Private, so Instance() is the only way to build one. Common.basicAPIKey is read here
        /// once, so this instance never sees a later change to the key.
        /// </summary>
        private Networks()
        {
            _header.Add("Content-Type", "application/json");
            _header.Add("x-api-key", (string)Common.basicAPIKey);
        }

        public void checkVersion(Action<string> whenServerResponed)
        {
            // The coroutine is hosted by ManagerScript.This, which must already exist when this is
            // called. Every public method below follows the same pattern, so each request's
            // lifetime is tied to that component.
            ManagerScript.This.StartCoroutine(crtGetVersion(whenServerResponed));
        }

        public void readSettings(Action<string> whenServerResponed)
        {
            ManagerScript.This.StartCoroutine(crtReadSettings(whenServerResponed));
        }

        public void login()
        {
            ManagerScript.This.StartCoroutine(crtLogin());
        }

        /// <summary>
        /// The purchase is logged along with a snapshot of the player's totals. The reply is
        /// ignored.
        /// </summary>
        public void logPurchase(string item, decimal price)
        {
            ManagerScript.This.StartCoroutine(crtLogPurchase(item, price));
        }

        public void setGoogle(string gamerID)
        {
            ManagerScript.This.StartCoroutine(crtSetGoogle(gamerID));
        }

        public void getLatestNotice(Action<string> whenServerResponed)
        {
            ManagerScript.This.StartCoroutine(crtGetLatestNotice(whenServerResponed));
        }

        public void confirmNotice(long timestamp)
        {
            ManagerScript.This.StartCoroutine(crtConfirmNotice(timestamp));
        }

        public void getUserInfo()
        {
            ManagerScript.This.StartCoroutine(crtGetUserInfo());
        }

        public void getConfirmCount(long timestamp)
        {
            ManagerScript.This.StartCoroutine(crtGetConfirmCount(timestamp));
        }

        /// <summary>
        /// The callback takes no arguments. It fires only when the server replies with the JSON
        /// string ok, not on any other successful reply.
        /// </summary>
        public void addFocusTime(int remainedFocusTime, Action whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtAddFocusTime(remainedFocusTime, whenServerRespond));
        }

        /// <summary>
        /// The version number goes to Unity's cache. A cached bundle with the same version is
        /// reused, and a different version makes it download again.
        /// </summary>
        public void loadAssetBundle(string fileName, int version, Action<string, AssetBundle> whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtLoadAssetBundle(fileName, version, whenServerRespond));
        }

        public void askRedeemCoupon(string code, Action<string> whenServerResponed)
        {
            ManagerScript.This.StartCoroutine(crtAskRedeemCoupon(code, whenServerResponed));
        }

        public void getOfferWallReward(Action<string> whenServerResponded)
        {
            ManagerScript.This.StartCoroutine(crtGetOfferWallReward(whenServerResponded));
        }

        /// <summary>
        /// The callback is optional and receives the raw reply text.
        /// </summary>
        public void putDailyRankValue(string stage, string type, int value, int points, int elapsedSeq, Action<string> whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtPutDailyRankValue(stage, type, value, points, elapsedSeq, whenServerRespond));
        }

        /// <summary>
        /// By default this asks for 10 entries with no callback. When a callback is given, it
        /// receives the stage name rather than the reply, because the reply is stored in
        /// StageRankCache.
        /// </summary>
        public void getDailyRank(string stage, int limit = 10, Action<string> whenServerRespond = null)
        {
            ManagerScript.This.StartCoroutine(crtGetDailyRank(stage, limit, whenServerRespond));
        }

        public void attend(Action whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtAttend(whenServerRespond));
        }

        /// <summary>
        /// The DC calls share DailyContestCache. Each one stores its reply there before its
        /// argument-less callback runs, except DCPutValue, which passes the raw reply to its
        /// callback.
        /// </summary>
        public void DCGet(string gradeTS, Action whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtDCGet(gradeTS, whenServerRespond));
        }

        public void DCGetNext(Action whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtDCGetNext(whenServerRespond));
        }

        public void DCGetRank(string gradeTS, int limit = 10, Action whenServerRespond = null)
        {
            ManagerScript.This.StartCoroutine(crtDCGetRank(gradeTS, limit, whenServerRespond));
        }

        public void DCJoin(string gradeTS, Action whenServerRespond)
        {
            ManagerScript.This.StartCoroutine(crtDCJoin(gradeTS, whenServerRespond));
        }

        /// <summary>
        /// The gradeTS comes from the one saved in PlayerData rather than from an argument. When
        /// the saved value is "(null)", nothing is sent.
        /// </summary>
        public void DCPutValue(string type, int value, int points, int elapsedSeq, Action<string> whenServerResponded)
        {
            ManagerScript.This.StartCoroutine(crtDCPutValue(type, value, points, elapsedSeq, whenServerResponded));
        }

        IEnumerator crtGetVersion(Action<string> whenServerResponed)
        {
            // Get CDN server's version
            WWW www = new WWW((string)Common.cdnServer + "/ver");
            // Waits until the download finishes or fails. The callback below runs only on success,
            // and a failure is neither logged nor reported.
            yield return www;

            if (www.error == null)
            {
                whenServerResponed(www.text);
            }
        }

        IEnumerator crtReadSettings(Action<string> whenServerResponed)
        {
            // Get CDN server's settings
            WWW www = new WWW((string)Common.cdnServer + "/settings.json");
            yield return www;

            if (www.error == null)
            {
                whenServerResponed(www.text);
            }
        }

        IEnumerator crtLogin()
        {
            // The stage index arrives as text. Empty text becomes 0, and text that does not parse
            // becomes -1, so "12" is sent as 12 and "3-2" as -1.
            AnalyticsData.AppItselfLogData aild = AnalyticsData.getAppItselfLogData();
            string maxStageFullIndex = aild.maxStageFullIndex;
            if (string.IsNullOrEmpty(maxStageFullIndex))
            {
                maxStageFullIndex = "0";
            }
            int maxStageNumber;
            if (!int.TryParse(maxStageFullIndex, out maxStageNumber))
            {
                maxStageNumber = -1;
            }

            // The fields are nested under an Item key, while crtLogPurchase sends them at the top
            // level. Numbers are concatenated unquoted; only the two ids pass through
            // toJsonString.
            string bodyData = "{ \"Item\": {" +
                                           "\"srid\": " + toJsonString(PlayerData.getSRID()) + ", " +
                                           "\"ggid\": " + toJsonString(PlayerData.getGoogleID()) + ", " +
                                           "\"dias\": " + PlayerData.getDiamonds() + ", " +
                                           "\"coins\": " + PlayerData.getVillageCoins() + ", " +
                                           "\"stars\": " + PlayerData.getSumOfStars() + ", " +
                                           "\"stage\": " + maxStageNumber + ", " +
                                           "\"hero\": " + PlayerData.getHero() + ", " +
                                           "\"lc\": " + aild.totalLaunchCount + ", " +
                                           "\"sc\": " + aild.totalStageCount + ", " +
                                           "\"ft\": " + aild.totalFocusTime + " " +
                               "}}";

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/login", postData, _header);
            yield return www;

            // The reply body is ignored, so a successful request changes nothing on the client.
            if (www.error == null)
            {
                // There is no response.
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        IEnumerator crtLogPurchase(string item, decimal price)
        {
            // The stage parsing is the same as in crtLogin: empty becomes 0, and unparsable text
            // becomes -1.
            AnalyticsData.AppItselfLogData aild = AnalyticsData.getAppItselfLogData();
            string maxStageFullIndex = aild.maxStageFullIndex;
            if (string.IsNullOrEmpty(maxStageFullIndex))
            {
                maxStageFullIndex = "0";
            }
            int maxStageNumber;
            if (!int.TryParse(maxStageFullIndex, out maxStageNumber))
            {
                maxStageNumber = -1;
            }

            // The price is written inside quotes, built from decimal.ToString(), so it reaches the
            // server as a JSON string rather than a number. The item name is escaped through
            // toJsonString.
            string bodyData = "{" +
                                    "\"srid\": " + toJsonString(PlayerData.getSRID()) + ", " +
                                    "\"dias\": " + PlayerData.getDiamonds() + ", " +
                                    "\"coins\": " + PlayerData.getVillageCoins() + ", " +
                                    "\"stars\": " + PlayerData.getSumOfStars() + ", " +
                                    "\"stage\": " + maxStageNumber + ", " +
                                    "\"hero\": " + PlayerData.getHero() + ", " +
                                    "\"lc\": " + aild.totalLaunchCount + ", " +
                                    "\"sc\": " + aild.totalStageCount + ", " +
                                    "\"ft\": " + aild.totalFocusTime + ", " +
                                    "\"item\": " + toJsonString(item) + ", " +
                                    "\"price\": \"" + price + "\" " +
                              "}";

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/logpurchase", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // There is no response.
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        IEnumerator crtGetLatestNotice(Action<string> whenServerResponed)
        {
            string resource = "/getlatestnotice";
            // SettingsForNetwork.isTestNotice picks the test endpoint instead of the regular one.
            if (SettingsForNetwork.isTestNotice)
            {
                resource = "/testgetlatestnotice";
            }

            // Only the shared headers are passed; there is no body.
            WWW www = new WWW((string)Common.basicAPIServer + resource, null, _header);
            yield return www;

            if (www.error == null)
            {
                whenServerResponed(www.text);
            }
            else
            {
                Debug.Log("getLatestNotice Error: " + www.error);
            }
        }

        IEnumerator crtSetGoogle(string gamerID)
        {
            // Sends the gamer id together with the srid, both escaped. The reply is ignored.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"gamerID\": " + toJsonString(gamerID) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/google", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // There is no response.
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        IEnumerator crtConfirmNotice(long timestamp)
        {
            // The timestamp is written as a bare JSON number.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"timestamp\": " + timestamp.ToString() + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/confirmnotice", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // There is no response.
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        IEnumerator crtGetUserInfo()
        {
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/getuserinfo", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // The reply is handled by onGetUserInfo instead of being passed to a caller.
                onGetUserInfo(www.text);
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        void onGetUserInfo(string result)
        {
            // The reply is a JSON string, so the comparison includes its quotes. Any other reply
            // leaves Settings untouched, and these flags are only ever set to true here, never
            // cleared.
            if (result == "\"SuperTester\"")
            {
                // Super Tester
                Settings.unlockAll = true;
                Settings.changeHero = true;
                Settings.infiniteRefillHearts = true;
            }
            else if (result == "\"Tester\"")
            {
                // Normal Tester
                Settings.unlockAll = true;
            }
        }

        IEnumerator crtGetConfirmCount(long timestamp)
        {
            // Only the timestamp is sent, with no srid.
            string bodyData = "{\"timestamp\": " + timestamp + "}";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/getconfirmcount", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // The requested timestamp is passed along so the handler can drop a reply that
                // belongs to a notice that is no longer current.
                onGetConfirmCount(timestamp, www.text);
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        void onGetConfirmCount(long timestamp, string result)
        {
            // With no notice loaded, there is nothing to update.
            if (Notice.CurrentNotice == null)
            {
                return;
            }

            // When the latest time stamp changed, not follow the current time stamp, do not update the count.
            if (timestamp != Notice.CurrentNotice.timestamp)
            {
                return;
            }

            int count;
            // A reply that is not a number becomes 0. For example, "abc" sets confCount to 0,
            // while "17" sets it to 17.
            if (!int.TryParse(result, out count))
            {
                count = 0;
            }

            Notice.CurrentNotice.confCount = count;
        }

        IEnumerator crtAddFocusTime(int remainedFocusTime, Action whenServerRespond)
        {
            // remainedFocusTime is sent as ft, together with the current hero number.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"hero\": " + PlayerData.getHero() + ", \"ft\": " + remainedFocusTime + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/addfocustime", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // Success needs both no transport error and this exact quoted reply. Any other
                // text skips the callback without logging.
                if (www.text == "\"ok\"")
                {
                    whenServerRespond();
                }
            }
            else
            {
                Debug.Log("WWW Error: " + www.error);
            }
        }

        IEnumerator crtLoadAssetBundle(string fileName, int version, Action<string, AssetBundle> whenServerRespond)
        {
            // LoadFromCacheOrDownload needs the cache system ready, so the coroutine waits one
            // frame at a time until it is.
            while (!Caching.ready)
            {
                yield return null;
            }

            // The using block disposes the WWW after the callback returns. The AssetBundle handed
            // to the callback stays loaded, and its caller has to deal with it.
            using (WWW www = WWW.LoadFromCacheOrDownload((string)Common.cdnServer + "/AssetBundles/" + fileName, version))
            {
                yield return www;
                if (www.error != null)
                {
                    Debug.Log("WWW Error: " + www.error);
                }
                else
                {
                    AssetBundle bundle = www.assetBundle;
                    // A download that succeeds but yields no bundle is dropped with no log and no
                    // callback.
                    if (bundle != null)
                    {
                        whenServerRespond(fileName, bundle);
                    }
                }
            }
        }

        IEnumerator crtAskRedeemCoupon(string code, Action<string> whenServerResponed)
        {
            // The coupon code is escaped like the srid. The raw reply goes to the callback
            // unparsed.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"code\": " + toJsonString(code) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/askredeem", postData, _header);
            yield return www;

            if (www.error == null)
            {
                whenServerResponed(www.text);
            }
            else
            {
                Debug.Log("AskRedeemCoupon Error: " + www.error);
            }
        }

        IEnumerator crtGetOfferWallReward(Action<string> whenServerResponded)
        {
            // The reply text is passed straight to the callback on success. On failure, only a log
            // line is written.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/getuserreward", postData, _header);
            yield return www;

            if (www.error == null)
            {
                whenServerResponded(www.text);
            }
            else
            {
                Debug.Log("GetOfferWallReward Error: " + www.error);
            }
        }

        IEnumerator crtPutDailyRankValue(string stage, string type, int value, int points, int elapsedSeq, Action<string> whenServerRespond)
        {
            // userName comes from PlayerData.getGoogleUserName() and is escaped like the other
            // strings. userLevel is always sent as 0.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", " +
                                "\"stage\": " + toJsonString(stage) + ", " +
                                "\"type\": " + toJsonString(type) + ", " +
                                "\"value\": " + value.ToString() + ", " +
                                "\"points\": " + points.ToString() + ", " +
                                "\"elapsedSeq\": " + elapsedSeq.ToString() + ", " +
                                "\"userName\": " + toJsonString(PlayerData.getGoogleUserName()) + ", " +
                                "\"userHero\": " + PlayerData.getHero().ToString() + ", " +
                                "\"userLevel\": " + 0.ToString() + // currently level not use 
                                " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/putdailyrankvalue", postData, _header);
            yield return www;

            if (www.error == null)
            {
                if (whenServerRespond != null)
                {
                    whenServerRespond(www.text);
                }
            }
            else
            {
                Debug.Log("PutDailyRankValue Error: " + www.error);
            }
        }

        IEnumerator crtGetDailyRank(string stage, int limit, Action<string> whenServerRespond)
        {
            string bodyData = "{\"stage\": " + toJsonString(stage) + ", " +
                                "\"limit\": " + limit.ToString() + ", " +
                                "\"srid\": " + toJsonString(PlayerData.getSRID()) + " }";

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/getdailyrank", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // The cache is filled before the callback runs, so the callback can read the new
                // ranking from StageRankCache.
                StageRankCache.Instance().setStageRank(www.text);

                if (whenServerRespond != null)
                {
                    whenServerRespond(stage);
                }
            }
            else
            {
                Debug.Log("GetDailyRank Error: " + www.error);
            }
        }

        IEnumerator crtAttend(Action whenServerRespond)
        {
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/attend", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // The attendance reply is stored first, so the callback can read the updated
                // AttendanceBookCache.
                AttendanceBookCache.Instance().setInfo(www.text);

                if (whenServerRespond != null)
                {
                    whenServerRespond();
                }
            }
            else
            {
                Debug.Log("Attend Error: " + www.error);
            }
        }

        IEnumerator crtDCGet(string gradeTS, Action whenServerRespond)
        {
            // The gradeTS argument is sent under the key lastGradeTS, not gradeTS as in the other
            // DC requests.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"lastGradeTS\": " + toJsonString(gradeTS) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/dc/get", postData, _header);
            yield return www;

            if (www.error == null)
            {
                DailyContestCache.Instance().setContest(www.text);

                if (whenServerRespond != null)
                {
                    whenServerRespond();
                }
            }
            else
            {
                Debug.Log("DCGet Error: " + www.error);
            }
        }

        IEnumerator crtDCGetNext(Action whenServerResponded)
        {
            // The next-contest request carries an empty JSON object and no srid.
            string bodyData = "{}";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/dc/getnext", postData, _header);
            yield return www;

            if (www.error == null)
            {
                DailyContestCache.Instance().setNextContest(www.text);

                if (whenServerResponded != null)
                {
                    whenServerResponded();
                }
            }
            else
            {
                Debug.Log("DCGetNext Error: " + www.error);
            }
        }

        IEnumerator crtDCGetRank(string gradeTS, int limit, Action whenServerRespond)
        {
            // The limit is sent as a bare number; the ranking reply goes into
            // DailyContestCache.setRank.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"gradeTS\": " + toJsonString(gradeTS) + ", \"limit\": " + limit.ToString() + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/dc/getrank", postData, _header);
            yield return www;

            if (www.error == null)
            {
                DailyContestCache.Instance().setRank(www.text);

                if (whenServerRespond != null)
                {
                    whenServerRespond();
                }
            }
            else
            {
                Debug.Log("DCGetRank Error: " + www.error);
            }
        }

        IEnumerator crtDCJoin(string gradeTS, Action whenServerRespond)
        {
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", \"gradeTS\": " + toJsonString(gradeTS) + " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/dc/join", postData, _header);
            yield return www;

            if (www.error == null)
            {
                // The gradeTS is passed to the cache together with the reply.
                DailyContestCache.Instance().joinContest(gradeTS, www.text);

                if (whenServerRespond != null)
                {
                    whenServerRespond();
                }
            }
            else
            {
                Debug.Log("DCJoin Error: " + www.error);
            }
        }

        IEnumerator crtDCPutValue(string type, int value, int points, int elapsedSeq, Action<string> whenServerResponded)
        {
            string gradeTS = PlayerData.getDailyContest("gradeTS");

            // A stored value of "(null)" ends the coroutine at once, with no request and no
            // callback.
            if (gradeTS == "(null)")
            {
                yield break;
            }

            // The fields match crtPutDailyRankValue, with the saved gradeTS in place of stage. The
            // body also adds the saved contestPoint as userContestPoint.
            string bodyData = "{\"srid\": " + toJsonString(PlayerData.getSRID()) + ", " +
                                "\"gradeTS\": " + toJsonString(PlayerData.getDailyContest("gradeTS")) + ", " +
                                "\"type\": " + toJsonString(type) + ", " +
                                "\"value\": " + value.ToString() + ", " +
                                "\"points\": " + points.ToString() + ", " +
                                "\"elapsedSeq\": " + elapsedSeq.ToString() + ", " +
                                "\"userName\": " + toJsonString(PlayerData.getGoogleUserName()) + ", " +
                                "\"userHero\": " + PlayerData.getHero().ToString() + ", " +
                                "\"userLevel\": " + 0.ToString() + ", " + // currently level not use 
                                "\"userContestPoint\": " + PlayerData.getDailyContestInt("contestPoint").ToString() +
                                " }";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(bodyData);

            WWW www = new WWW((string)Common.basicAPIServer + "/dc/putvalue", postData, _header);
            yield return www;

            if (www.error == null)
            {
                if (whenServerResponded != null)
                {
                    whenServerResponded(www.text);
                }
            }
            else
            {
                Debug.Log("DCPutValue Error: " + www.error);
            }
        }

        /// <summary>
        /// Null becomes "" so the body never holds a bare null. The writer adds the surrounding
        /// quotes and escapes, so a"b is written as "a\"b".
        /// </summary>
        private static string toJsonString(string value)
        {
            JsonWriter writer = new JsonWriter { Validate = false };
            writer.Write(value ?? string.Empty);
            return writer.ToString();
        }

        public static Networks Instance()
        {
            // Built on first use. Later calls return the same object and its headers.
            if (_instance == null)
            {
                _instance = new Networks();
            }
            return _instance;
        }
    }
}
