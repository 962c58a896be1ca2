/*
 * Holds the game's Korean display text as static read-only fields: fixed labels, composite-format
 * templates with {0}, {1} slots, and lookup tables that map internal keys or indices to display
 * names and chat lines. None of it computes anything. Callers read a field, pick an entry by index
 * or key, and fill any slots themselves, so each slot's meaning and count must stay as those
 * callers expect. Many strings embed Unity rich-text color tags, which show as colors only in a UI
 * text component with rich text enabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace logic
{
	/// <summary>
	/// readonly fixes only the references, so any code can still change the arrays' elements and
	/// the dictionaries' entries at run time, and every later reader sees that change.
	/// </summary>
	public static class  Text
	{
		/// <summary>
		/// {0} is the missing coin amount, and the \n breaks force the three-line layout. When a
		/// template is filled with string.Format, it needs at least as many arguments as its
		/// highest slot index plus one, or a FormatException is thrown.
		/// </summary>
		public static readonly string buyCoinsDesc = "{0} 코인이 부족합니다.\n다이아몬드를\n사용하시겠습니까?";

		/// <summary>
		/// A value of 3 in {0} gives X3.
		/// </summary>
		public static readonly string needStars = "X{0}";
		public static readonly string remainedHeart = "남은 하트 : {0}";
		public static readonly string go = "GO";
		public static readonly string over = "OVER";
		/// <summary>
		/// A value of 2 gives GO(2).
		/// </summary>
		public static readonly string goWithHeart = "GO({0})";
		/// <summary>
		/// {0} is in seconds, as the trailing 초 shows.
		/// </summary>
		public static readonly string remainedTime = "남은 시간 : {0}초";
		/// <summary>
		/// The zero in the first line is fixed text; {0} is only the number of hearts being
		/// refilled.
		/// </summary>
		public static readonly string refillingPlayHearts = "남은 하트 : 0\n+{0} 충전중";
		/// <summary>
		/// This and the next field both take the number of hearts granted; the field names tell the
		/// ad-based button apart from the diamond-paid one.
		/// </summary>
		public static readonly string btnRefillPlayHeartsByAd = "무료 하트 +{0}";
		public static readonly string btnRefillPlayHeartsByDias = "하트 +{0}";
		/// <summary>
		/// {0} is seconds and {1} is hearts, so 30 and 1 give 30초 후 +1.
		/// </summary>
		public static readonly string disabledGo = "{0}초 후 +{1}";
		/// <summary>
		/// {0} and {1} are player counts, rewarded and total. {2} is the remaining time, which one
		/// of remainedTime_1hour, remainedTime_min or remainedTime_sec can supply.
		/// </summary>
		public static readonly string eventStageExplain = "보상획득 <color=#ff4e00>{0}</color> 명 / <color=#CCCCCC>{1}</color> 명\n남은 시간 : <color=yellow>{2}</color>";
		public static readonly string eventStageExplainEnd = "이벤트종료!";
		/// <summary>
		/// There are three granularities of remaining time: a fixed label for over an hour,
		/// otherwise minutes or seconds in {0}.
		/// </summary>
		public static readonly string remainedTime_1hour = "한시간 이상";
		public static readonly string remainedTime_min = "{0} 분";
		public static readonly string remainedTime_sec = "{0} 초";
		public static readonly string waitingForServer = "<color=#888888>...서버에서 받아오는 중...</color>";
		/// <summary>
		/// {0} is the total number of participants and {1} is the player's place, so 120 and 7 give
		/// 총 120명 중, 7번째! after the header line.
		/// </summary>
		public static readonly string eventStageSuccess = "<color=white><보상획득 성공></color>\n총 {0}명 중, <color=#ff4e00>{1}</color>번째!";
		public static readonly string eventStageLimit = "<color=#ff4e00>{0}명</color> / <color=black>{1}명</color>";

		//클리어 목표 달성
		public static readonly string completeLackDesc = "<color=#ffde00>별{0}개</color>까지 <color=#ffffff>{1}개</color> 부족";
		/// <summary>
		/// {0} is the star target and {1} is seconds. {2} follows 초 directly inside the same color
		/// tag, so whatever fills it is appended to the seconds.
		/// </summary>
		public static readonly string completeLackTimeDesc = "<color=#ffde00>별{0}개</color>까지 <color=#ffffff>{1}초{2}</color> 부족";

		//이벤트 정보
		public static readonly string stageInfo_time = "<color=#008080><목표></color>\n<color=yellow>{0}보다\n빨리 달리기</color>";
		/// <summary>
		/// {0} is the number of gold coins to collect.
		/// </summary>
		public static readonly string stageInfo_coin = "<color=#008080><목표></color>\n<color=yellow>황금코인 {0}개 모으기</color>";
		/// <summary>
		/// In the item and monster variants, {0} is the rival and {1} is the display name.
		/// itemNames and monsterNames further down hold Korean values for such names.
		/// </summary>
		public static readonly string stageInfo_item = "<color=#008080><목표></color>\n<color=yellow>{0}보다</color>\n<color=aqua>{1}</color> <color=yellow>많이 먹기</color>";
		public static readonly string stageInfo_monster = "<color=#008080><목표></color>\n<color=yellow>{0}보다</color>\n<color=aqua>{1}</color> <color=yellow>많이 잡기</color>";

		//일간대회 결과
		public static readonly string dailyStageRank_remained = "남은시간 ";
		public static readonly string dailyStageRank_over = "<color=#c29aff>대회 종료</color>";
		public static readonly string dailyStageRank_event = "이벤트 대회";
		/// <summary>
		/// The slots are {0} month, {1} day, and {2} to {3} the start and end hours.
		/// </summary>
		public static readonly string dailyStageRank_DurDesc = "{0}월 {1}일 일간대회({2}~{3}시)";
		/// <summary>
		/// {0} is a world number.
		/// </summary>
		public static readonly string dailyStageRank_Desc = "월드 {0} 러너 전용";
		public static readonly string dailyStageRank_Desc_All = "모든 러너 참가 가능";
		/// <summary>
		/// The rank strings differ only in color: ranks one to three get their own shades, and
		/// every other rank uses dailyStageRank_rank_others.
		/// </summary>
		public static readonly string dailyStageRank_rank_1 = "<color=#ff6102>{0}</color>";
		public static readonly string dailyStageRank_rank_2 = "<color=#ff8b02>{0}</color>";
		public static readonly string dailyStageRank_rank_3 = "<color=#ffb502>{0}</color>";
		public static readonly string dailyStageRank_rank_others = "<color=#fff04b>{0}</color>";

		//hero
		public static readonly string[] heroNames = {string.Empty, "도티", "잠뜰", "태경", "쁘띠허브", "비콘", "빅민", "찬이", "말이야", "테드", "김블루", "퀸톨", "램램", "김재원"};
		/// <summary>
		/// This array runs parallel to heroNames: both hold 14 entries with an empty string at
		/// index 0, so hero indices start at 1 and must stay aligned across the two arrays. Each
		/// entry adds the Korean particle for with, 과 after a final consonant and 와 after a vowel,
		/// so a new hero needs the matching form here. heroDesc below is keyed by two-letter codes,
		/// not by these indices.
		/// </summary>
		public static readonly string[] heroNamesAnd = {string.Empty, "도티와", "잠뜰과", "태경과", "쁘띠허브와", "비콘과", "빅민과", "찬이와", "말이야와", "테드와", "김블루와", "퀸톨과", "램램과", "김재원과"};
		public static readonly string opponent = "상대";
		public static readonly string decide = "결정하기";
		public static readonly string leftHandMode = "왼손 점프";
		public static readonly string rightHandMode = "오른손 점프";
		/// <summary>
		/// These are colored amount labels for coins and diamonds; count below is the same amount
		/// form without color.
		/// </summary>
		public static readonly string coin = "<color=#FEC016>코인 {0}개</color>";
		public static readonly string diamond = "<color=#69C4CC>다이아 {0}개</color>";
		public static readonly string count = "{0}개";

		/// <summary>
		/// Two counts are shown as {0}/{1}, so 1 and 3 give 이어달리기(1/3).
		/// </summary>
		public static readonly string continueTitle = "이어달리기({0}/{1})";

		//user
		public static readonly string defaultUserName = "(무명러너)";

		//offerwall
		public static readonly string offerWallWaiting = "대기중";
		/// <summary>
		/// These are the two states of the offer wall button label.
		/// </summary>
		public static readonly string offerWallReady = "무료 충전소";
		public static readonly string timeMoreThanTenHours = "10시간 이상";
		/// <summary>
		/// These four time formats leave choosing one to the caller. For example, 3,725 seconds is
		/// 1 hour 2 minutes 5 seconds and fits timeLessThanTenHours as (1, 2), which drops the
		/// seconds; 125 seconds fits timeLessThanOneHour as (2, 5).
		/// </summary>
		public static readonly string timeLessThanTenHours = "{0}시간 {1}분";
		public static readonly string timeLessThanOneHour = "{0}분 {1}초";
		public static readonly string timeLessThanOneMin = "{0}초";
		public static readonly string showFreeDiaTimeNoWait = "시청가능";

		//boost
		public static readonly Dictionary<string, string> boostNames = new Dictionary<string, string>{
			{"boostMaget", "자석"},
			{"boostInvincibility", "레인보호"},
			{"boostDoubleCoins", "더블코인"},
			{"boostShield", "보호막"}
		};

		/// <summary>
		/// {0} takes a boost display name, which boostNames above maps from internal keys. Those
		/// keys must match exactly, including the spelling boostMaget, because the dictionary
		/// compares strings case-sensitively by default, and a missing key makes its indexer throw
		/// KeyNotFoundException.
		/// </summary>
		public static readonly string earnResourceBoost = "{0} 아이템을 {1}개 얻었습니다.";
		public static readonly string earnResourceCoin = "코인 {0}개를 얻었습니다.";
		public static readonly string earnResourceDiamond = "다이아몬드 {0}개를 얻었습니다.";
		/// <summary>
		/// This is the offer-wall form of earnResourceDiamond, with the same single amount slot.
		/// </summary>
		public static readonly string earnResourceDiamondByOfferWall = "무료 충전소를 통해,\n다이아몬드 {0}개를 얻었습니다.";
		/// <summary>
		/// {0} is the coins spent and {1} is the diamonds received.
		/// </summary>
		public static readonly string successToBuyDiamondsByCoins = "{0} 코인으로\n{1} 다이아를 구입했습니다.";
		public static readonly string successToBuyDiamondsByCash = "감사합니다!!!\n<color=#69C4CC>다이아몬드 {0}개</color> <color=orange>충전 완료!</color>\n<color=#f6cf17>[</color><color=#D07070>주의</color><color=#f6cf17>] 앱을 삭제하면\n복구되지 않습니다.</color>";
		/// <summary>
		/// {1} is a wait time before the next ad, which the timeLessThan formats above could
		/// supply; everything after it is fixed, multi-colored text.
		/// </summary>
		public static readonly string successToBuyDiamondsByAd = "광고로 <color=#69C4CC>다이아몬드 {0}개</color> 득!\n{1} 후에 다시 보세요~\n<color=orange>재미있는 광고!</color>\n더 재미있는 <color=yellow>샌</color><color=white>드</color><color=red>박</color><color=teal>스</color><color=white>런</color>!";

		//version
		public static readonly string endOfOpenBetaMessage = "<color=#e53b30>오픈베타</color>가 종료되었습니다.\n앱을 삭제하지 않으면\n<color=#ffd437>데이터를 유지</color>할 수 있습니다.\n<color=#ffffff>2월 13일</color> <color=#2fcfe8>정식출시</color>를 기다려주세요!";
		/// <summary>
		/// versionUpJustNeeded and versionUpForced hold identical text, so the two cases differ
		/// only in which field a caller reads and what it does afterwards.
		/// </summary>
		public static readonly string versionUpJustNeeded = "<color=#ffd437>새롭고 재미있는 내용</color>이\n업데이트 되었습니다.\n마켓에서 <color=#2fcfe8>최신버젼</color>을 받아주세요!";
		public static readonly string versionUpForced =  "<color=#ffd437>새롭고 재미있는 내용</color>이\n업데이트 되었습니다.\n마켓에서 <color=#2fcfe8>최신버젼</color>을 받아주세요!";

		public static readonly string buyDiamondsDesc = "<color=#f77717>*</color> <color=#f6cf17>코인과 다이아는 앱을 삭제하면 복구되지 않습니다</color> <color=#f77717>*</color>";

		/// <summary>
		/// {0} is the days left in the current week. attendanceBookExpirationDescFor0 below is the
		/// variant without a slot, for when that count is zero.
		/// </summary>
		public static readonly string attendanceBookExpirationDesc = "<color=#22A6CF>금주차 {0}일 남음</color> <color=#3F7E92>(월요일 새벽4시 재시작)</color>";
		public static readonly string attendanceBookExpirationDescFor0 = "<color=#22A6CF>금주차 출석 종료</color> <color=#3F7E92>(월요일 새벽4시 재시작)</color>";
		/// <summary>
		/// {0} is the week number.
		/// </summary>
		public static readonly string attendanceBookCycleDesc = "{0}주차";
		public static readonly string noticeReward_Confirm = "확인";
		/// <summary>
		/// Each reward button label takes an amount in {0}. The DC and SH forms carry the same
		/// Korean names as the double-coin and shield values in boostNames.
		/// </summary>
		public static readonly string noticeReward_Dia = "다이아몬드 <color=aqua>{0}</color>개 받기";
		public static readonly string noticeReward_Coin = "코인 <color=yellow>{0}</color>개 받기";
		public static readonly string noticeReward_Boost_DC = "더블코인 <color=yellow>{0}</color>개 받기";
		public static readonly string noticeReward_Boost_SH = "보호막 <color=yellow>{0}</color>개 받기";
		public static readonly string noticeReward_EventStage = "EVENT";

		/// <summary>
		/// {0} is the number of stars still needed.
		/// </summary>
		public static readonly string worldUnlockDesc = "<color=#dfc311>별 {0}개</color>를 더 모으면 다음 월드로!";

		/// <summary>
		/// {0} is the hero name inside a light-blue bracket label. {1} sits directly before 함께 with
		/// no particle, so a heroNamesAnd entry reads correctly there and a heroNames entry does
		/// not; the same holds in the next field.
		/// </summary>
		public static readonly string buyHeroConfirmDesc = "<color=lightblue><{0}></color>\n{1} 함께 달려봐요!";
		public static readonly string selectStartHeroConfirmDesc = "<color=lightblue><{0}></color>\n{1} 함께 <color=#ffd153>샌</color><color=white>드</color><color=#fc2833>박</color><color=#00d2e6>스</color><color=white>런</color>을 시작합니다!";
		/// <summary>
		/// {0} is the hero name.
		/// </summary>
		public static readonly string successToBuyHero = "<color=lightblue>{0}</color>도 우리와 함께 달립니다.\n<color=#f6cf17>[</color><color=#D07070>주의</color><color=#f6cf17>] 앱을 삭제하면\n복구되지 않습니다.</color>";
		public static readonly string initialHeroShopSelectedTitle = "<color=#ffd153>샌</color><color=white>드</color><color=#fc2833>박</color><color=#00d2e6>스</color><color=white>런</color>";

		//vungle
		public static readonly string vungle_alertTitle = "광고 중단";
		/// <summary>
		/// These messages belong to the dialog shown when an ad is stopped early, one per reward
		/// kind. vungle_alertTitle gives its title, and vungle_closeText and vungle_continueText
		/// give its two button labels.
		/// </summary>
		public static readonly string vungle_alertText_FreeDiamonds = "광고를 중단하면 다이아몬드 보상을 받을 수 없습니다.";
		public static readonly string vungle_alertText_PlayHearts = "광고를 중단하면 하트 보상을 받을 수 없습니다.";
		public static readonly string vungle_alertText_DoubleCoins = "광고를 중단하면 코인 2배를 받을 수 없습니다.";
		public static readonly string vungle_closeText = "중단";
		public static readonly string vungle_continueText = "계속보기";

		//redeem system
		public static readonly string failToGetRedeem_no = "해당 <color=#7cf3ff>쿠폰코드</color>를 찾을 수 없습니다.\n기간이 지났거나 존재하지 않는\n<color=#7cf3ff>쿠폰코드</color>입니다.";
		/// <summary>
		/// There are three distinct redeem failures: code not found or expired, supply used up, and
		/// code already used once. The success text below takes the reward description in {0}.
		/// </summary>
		public static readonly string failToGetRedeem_limit = "쿠폰이 모두 소진되었습니다!\n쿠폰 이벤트에 참여해주셔서 감사합니다!";
		public static readonly string failToGetRedeem_already = "이미 받으셨습니다.\n<color=#7cf3ff>쿠폰코드</color>는 1회만 사용할 수 있습니다.";
		public static readonly string successToGetRedeem = "축하합니다!\n{0}를 받았습니다.";

		//daily contest
		//종료
		public static readonly string dailyContestOverInStage = "이번시간 리그챌린지가 종료되었습니다. 곧 최종 순위를 확인할 수 있습니다.";
		//공통
		public static readonly string dailyContestTitle = "{0}월 {1}일 리그 챌린지";
		/// <summary>
		/// There are three league keys, Gr01 to Gr03. The dailyContestDescForGr and
		/// dailyContestRankDescForGr fields below use the same suffixes, one field per league.
		/// </summary>
		public static readonly Dictionary<string, string> dailyContestLeagues = new Dictionary<string, string> {
			{"Gr01", "러너"},
			{"Gr02", "루키"},
			{"Gr03", "프로"}
		};
		/// <summary>
		/// {0} in this and the next field takes a league display name such as a dailyContestLeagues
		/// value.
		/// </summary>
		public static readonly string dailyContestEnter = "{0} 리그 입장하기";
		public static readonly string dailyContestEnterOver = "{0} 리그 종료";
		/// <summary>
		/// A rank is shown either as a place such as 3위 or as a percentage such as 15%.
		/// </summary>
		public static readonly string dailyContestOrdinalRank = "{0}위";
		public static readonly string dailyContestPercentRank = "{0}%";
		public static readonly string dailyContestNoRanked = "미참가";
		/// <summary>
		/// These are minute and second countdowns, first for time left before closing, then for
		/// time before opening.
		/// </summary>
		public static readonly string dailyContestIconInfoTimeLeft = "{0}분 남음";
		public static readonly string dailyContestIconInfoTimeLeftSec = "{0}초 남음";
		public static readonly string dailyContestIconInfoTimeLeftConfirmResult = "결과확인";
		public static readonly string dailyContestIconInfoOpenTimeLeft = "{0}분 후 시작";
		public static readonly string dailyContestIconInfoOpenTimeLeftSec = "{0}초 후 시작";
		/// <summary>
		/// The slots are {0} month, {1} day and {2} hour.
		/// </summary>
		public static readonly string dailyContestIconInfoOpenDate = "{0}.{1}. {2}시 시작";
		public static readonly string dailyContestEnd = "OVER";


		//인포
		public static readonly string dailyContestLeague = "리그 대회";
		/// <summary>
		/// The leading spaces are part of the value, unlike dailyContestEnterAgain.
		/// </summary>
		public static readonly string dailyContestEnterFirstTime = "       입장";
		public static readonly string dailyContestEnterAgain = "입장";
		public static readonly string dailyContestEnterTimeout = "결과확인";	//시간 종료
		public static readonly string dailyContestEnterDisableNoTicket = "{0}티켓 필요";
		public static readonly string dailyContestEnterDisableNotAllow = "하위 입장불가";

		//결과
		public static readonly string dailyContestResultRank = "최종 순위 {0}";
		public static readonly string dailyContestResultFail = "보상 획득 실패";
		/// <summary>
		/// {0} is a reward noun and {1} its count, so 티켓 and 2 give 티켓 2개 획득.
		/// </summary>
		public static readonly string dailyContestResultSuccess = "{0} {1}개 획득";
		public static readonly string dailyContestTicket = "티켓";
		public static readonly string dailyContestTrophy = "트로피";
		/// <summary>
		/// {0} is the coin amount.
		/// </summary>
		public static readonly string dailyContestResultRewardCoin = "코인 {0} 획득";

		//대회진행
		public static readonly string dailyContestRank_Desc_All = "리그챌린지 랭킹";
		/// <summary>
		/// Each league's description writes the 30% cut as literal text rather than a slot.
		/// </summary>
		public static readonly string dailyContestDescForGr01 = "상위 <color=#a9ed05>30%</color> 안에 들고 루키리그 티켓을 획득하세요!";
		public static readonly string dailyContestDescForGr02 = "상위 <color=#a9ed05>30%</color> 안에 들고 <color=#c90f0e>프로리그</color> 티켓을 획득하세요!";
		public static readonly string dailyContestDescForGr03 = "상위 <color=#a9ed05>30%</color> 안에 들어 <color=#ffff40>승점과 상금</color>을 받으세요!";
		public static readonly string dailyContestRankDescForGr01 = "현재 <color=#76f381>{0}</color> 루키티켓 획득 가능";
		public static readonly string dailyContestRankDescForGr02 = "현재 <color=#76f381>{0}</color> 프로티켓 획득 가능";
		public static readonly string dailyContestRankDescForGr03 = "현재 <color=#76f381>{0}</color> 승점과 상금 획득 가능";
		/// <summary>
		/// {0} comes before 상금, the prize, and {1} is the coin amount shown on the second line.
		/// </summary>
		public static readonly string dailyContestCoinReward = "{0} 상금\n<color=#FEC016>코인 {1}</color>";
		/// <summary>
		/// The _1st forms measure the gap to first place and the _30p forms the gap to the 30% cut.
		/// The Time forms take seconds in {0} and an appended part in {1}, like
		/// completeLackTimeDesc.
		/// </summary>
		public static readonly string dailyContestCompleteLackDesc_1st = "<color=#ffde00>1위</color>보다 <color=#ffffff>{0}</color> 부족";
		public static readonly string dailyContestCompleteLackTimeDesc_1st = "<color=#ffde00>1위</color>보다 <color=#ffffff>{0}초{1}</color> 부족";
		public static readonly string dailyContestCompleteLackDesc_30p = "<color=#ffde00>30%</color>에 <color=#ffffff>{0}</color> 부족";
		public static readonly string dailyContestCompleteLackTimeDesc_30p = "<color=#ffde00>30%</color>에 <color=#ffffff>{0}초{1}</color> 부족";
		public static readonly string failToShowAttendanceBook = "네트워크 환경이 원활하지 않아,  출석부에 접근할 수 없습니다.\n잠시 후 다시 시도해보세요.";

		//버튼
		public static readonly string[] confirmPopup = {"확인합니다.",
			"필요하지 않습니다.",
			"생명력이 더이상 필요하지 \n않습니다.",
			"필요하지 않습니다.",
			"광고 출력에 문제가 있습니다. \n다음에 다시 시도해보세요.",
			"다이아몬드 상점 운영에 \n문제가 있습니다. \n잠시 후 다시 시도해보세요.",
			"새로운 월드가 열렸습니다.",
			"보상으로 다이아몬드를 \n받았습니다.",
			"다이아몬드 보상과 함께\n다음 월드가 열렸습니다.",
			"코인이 부족합니다.",
			string.Empty,
			"<color=#ffd437>새로운 월드</color> <color=#ffd437>커밍 순~!</color>\n<color=#ffffff>네이버 카페</color>에서\n업데이트 소식을 확인하세요!",
			string.Empty,
			string.Empty};
		/// <summary>
		/// yesnoPopup has 9 entries and confirmPopup above has 14, with empty strings at
		/// confirmPopup indices 10, 12 and 13. Both are read by index, so reordering them changes
		/// what every index shows. In yesnoPopup, indices 3 to 6 name the same four heroes as
		/// heroNames[1] to heroNames[4], in that order, so for those four the popup index is the
		/// hero index plus 2.
		/// </summary>
		public static readonly string[] yesnoPopup = {"진행하시겠습니까?",
			"진행하시겠습니까?",
			"코인을 사용하여\n다이아몬드를 구입하시겠습니까?",
			"도티와 함께 하시겠습니까?",
			"잠뜰과 함께 하시겠습니까?",
			"태경과 함께 하시겠습니까?",
			"쁘띠허브와 함께 하시겠습니까?",
			"다음 월드를 언락하시겠습니까?",
			"샌드박스런을 종료하시겠습니까?"};

		//DB의 아이템 name을 한국어로 변환
		public static readonly Dictionary<string, string> itemNames = new Dictionary<string, string>
		{
			{ "default", "아이템" },
			{ "apple_red", "사과" },
			{ "mushroom1", "버섯" },
			{ "mushroom2", "독버섯" },
			{ "quartz_w", "석영" },
			{ "herb", "약초" },
			{ "pumpkin", "호박" },
			{ "meat1", "고기" },
			{ "peach", "복숭아" },
			{ "cherry", "체리" },
			{ "scroll_w", "양피지" },
			{ "quartz_p", "수정" },
			{ "watermelon", "수박" },
			{ "garlic", "마늘" },
			{ "crystal_stone", "수정석" },
			{ "cake1", "케이크" },
			{ "apple_gold", "황금사과" },
			{ "bread2", "빵" },
			{ "plum", "자두" },
			{ "carrot", "당근" },
			{ "book_r", "책" },
			{ "package", "소포" },
			{ "acorn", "도토리" },
			{ "cake2", "머핀" }
		};

		//초기 도입부 텍스트
		public static readonly string initialHeroShopSelectedText = "도티, 잠뜰, 태경, 쁘 띠허브. 이들이 샌드 박스 월드에 다시 모 였습니다.\n다른 친구들도 하나둘 모여들기 시작합니다. 뭔가 놀라운 일이 벌 어지고 있는 것 같은 데, 도대체 무슨 일일 까요?";

		//영웅 설명
		public static readonly Dictionary<string, string> heroDesc = new Dictionary<string, string>{
			{"DT", "리더십 넘치는 대장! 언제나 친구들과 함께 좌충우돌 우당탕!\n우리도 함께 신나는 모험을 떠나볼까요?"},
			{"SG", "잠자는 것이 세상에서 제일 좋아! 매사에 시 큰둥한 척하지만 알고 보면 마음 따뜻한  말괄량이 소녀에요!"},
			{"TK", "최고의 플레이어! 못 하는 게임이 없다!\n샌드박스 월드에서도 그의 능력을 발휘할 수 있을까요?"},
			{"PH", "누구에게나 사랑받는 귀요미! 무엇이든 말 만 하면 뚝딱뚝딱! 샌드박스 월드의 만능 재주꾼!"},
			{"BC", "드디어 비콘이 잠에서 깨어났어요. 샌드박스 월드에는 무슨일로 내 려 왔을까요? 비콘이 도 소문을 들은 것일 까요?"},
			{"BM", "더 이상 쉬고 있을 수 만은 없다! 끊임없는 수련을 통해 더 강해 졌어요! 빅민이와 함께 달려볼까요?"},
			{"CN", "멋이라는 것이 폭발 한다! 샌드박스 월드 최고의 사랑꾼! 그와 함께 행운이 가득한 달리기를 즐겨요!"},
			{"MR", "세상의 모든 재미를 찾아 달리는 말이야와 요정 끼야.\n말.이.야.와.친.구.들!\n함께 달려요~"},
			{"TD", "테드가 샌드박스런을 한다는 것 그 자체가 예쓰잼! 약빤 테드와 함께 가보도록 하죠~\n렛츠고!"},
			{"KB", "피카리스코의 빅보스 김블루 등장! 그는 어 떤 소원을 빌기 위해 소원의 샘 경주에 참가한 걸까요?"},
			{"QT", "뚠뚜둔~! 또랑또랑 맑 고 고운 목소리의 여 고생 퀸톨! 베일에 싸 인 그녀의 달리기 실 력은 과연 어느 정도 일까요?"},
			{"RR", "몽글몽글 미소년 램램 이 소원의 샘 이야기 를 듣고 나타났어요! 순수한 얼굴 뒤로 타 오르는 승부욕에 깜짝 놀랄걸요?"},
			{"KJ", "고오급 시계 최고의 즐겜 유저가 샌드박스 월드에 등장!? 아하하 하~ 명랑한 웃음소리 와 함께 달리면 너~무 햄보케요!"}
		};

		//몬스터 name을 한글로 변환
		public static readonly Dictionary<string, string> monsterNames = new Dictionary<string, string>{
			{ "default", "몬스터" },
			{ "SlimeBasic", "슬라임" },
			{ "SlimeCap", "슬라임 병사" },
			{ "SlimeMustache", "슬라임 장군" },
			{ "SktSword", "해골 병사" },
			{ "Bee", "꿀벌" }
		};

		//코인 설명 상황별
		public static readonly string[] coinReadyChat = {"황금 코인을\n모두 모아보라구!",
			"반짝 반짝 황금 코인\n전부 모아 보라구!",
			"황금 코인 모으기!\n쉽지 않을걸?",
			"황금 코인 모으기!\n화이팅!\n전부 모아봐!",
			"황금 코인 모으기야\n자신 있지? 화이팅!",
			"황금 코인!\n모으기 어렵지만\n꼭 도전 해봐!"
		};

		/// <summary>
		/// Chat lines come in ready, restart, lose, win and draw sets per goal type, with differing
		/// lengths; here coinReadyChat has 6 and coinRestartChat 10. An index picked at random must
		/// therefore be bounded by each array's own Length, for example UnityEngine.Random.Range(0,
		/// array.Length), whose int overload excludes the upper bound.
		/// </summary>
		public static readonly string[] coinRestartChat = {"역시 어렵지?\n그치만 너라면\n다 모을 수 있어!",
			"할 수 있어!, 황금 코인을\n전~부 모으자고!",
			"집중하자!\n나를 따라 외쳐봐!\n황!금!코!인!",
			"아깝다! 많이 모았는데!\n다시 도전? 콜?",
			"이제 손 좀 풀렸지?\nGO버튼 눌러봐!\n할 수 있어!",
			"황금 코인 맵은\n어렵지만 패턴이 있어!\n눈치 챘어?",
			"자! 다시 해보자!\n다음 번엔\n다 모을 수 있을 거야!",
			"아쉽다!\n집중 해서 한 판 더?\n아자 아자!",
			"다시! 이번에 성공하면\n친구들에게\n맘껏 자랑하라구!",
			"이번엔 꼭\n퍼펙트 클리어 해봐!\n녹화 잊지마!"
		};
		/// <summary>
		/// timeReadyChat has 6 entries, timeRestartChat 9, timeLoseChat 7, timeWinChat 6 and
		/// timeDrawChat 5, and no line in the time set has a slot.
		/// </summary>
		public static readonly string[] timeReadyChat = {"빨리 달리기로\n날 이길 수 있을까?",
			"빨리 달리기 시합하자!\n당연히 1등은\n나겠지만! 후훗",
			"빨리 달리기 잘한다구?\n거짓말!\n나보다 느릴 것 같은데?",
			"너 빨리 달리기 잘한다며?\n나랑 겨뤄볼래? 후후후!",
			"빨리 달리기 시합이야!\n내가 이 구역\n빨리 달리기 1등이라구!",
			"누가 먼저 골인할까?\n따라올 테면 따라와 봐~"
		};
		public static readonly string[] timeRestartChat = {"아쉽지?\n다시 시합해보자!\n너랑 달리니까 재밌어!",
			"다시 시합 하자!\n같이 달리니까 재밌다구!",
			"생각보다 어렵지?\n다시 시합해보자!\n재밌잖아!",
			"이제 손 좀 풀렸지?\nGO버튼 눌러봐!\n또 같이 달리자!",
			"아쉽지? 다시 해볼래?\n재밌게! 빠르게!\nGO~GO~GO~!!",
			"자! 다시 해보자!\n이번에야말로\n날 이겨 보라구!",
			"아쉽다!\n집중 해서 한 판 더?",
			"다시 해보자!\n시합 하는 거\n완전 재밌는데?",
			"같이 하니까 재밌다!\n우리 시합 녹화해서\n자랑도 해봐!"
		};
		/// <summary>
		/// Lose, win and draw are told from the rival's side, so these lose lines fit a run in
		/// which the player beats the rival.
		/// </summary>
		public static readonly string[] timeLoseChat = {"이럴수가!\n나보다 빠르다고?",
			"말도 안돼!\n내가 지다니!",
			"쳇! 난 지지 않았어!\n..눈에서 땀이 나네...",
			"내가 지다니\n이건 꿈일거야!\n에잇, 깨어나라구!",
			"날 이겼다고?\n거짓말이야!\n그럴 거야..",
			"내가 졌다고?!\n그럴 리 없어!\n그럴 리 없다구..",
			"칫! 내가 지다니..\n오늘 컨디션이 안 좋았어"
		};
		public static readonly string[] timeWinChat = {"나이스! 좋았어!\n역시 1등은 나라구!",
			"후후훗, 거 봐,\n내가 1등이랬지?",
			"아~식은 죽 먹기!\n역시 난 빠르다니까!",
			"아싸~!\n만세~! 내가 1등이야!",
			"내가 이겼어~!\n후후후 너도 나쁘진 않았어",
			"아~ 계속 1등만 하니까\n조금 피곤한 걸? 후훗"
		};
		public static readonly string[] timeDrawChat = {"휴! 동점이라니!\n재밌는 승부였어\n다음 번엔 내가 이긴다!",
			"동점이라구?\n재밌네! 다시 하면\n무조건 이길거야!",
			"동점은 처음이야!\n나 만큼 잘 달리는 사람은\n처음 봐!",
			"와우! 나랑 비겼다고?\n너 정말 잘 달리는구나!",
			"동점이면 공동 우승!\n다시 하면\n내가 당연히 이길 걸?"
		};

		//아이템 설명 상황별
		public static readonly string[] itemReadyChat = {"{0} 모으기 시합이야!\n나보다 많이\n못 모을걸?",
			"빨리 시작하자!\n{0} 모으기 시합!\nGO,GO,GO!",
			"{0} 모으기 시합 1등이\n바로 나라구!\n날 이길 순 없어!",
			"{0} 많이 모아봤어?\n나랑 겨뤄보자! 콜?",
			"어서 달려보자!\n{0} 많이 모으기 시합\n준비 됐어?"
		};
		/// <summary>
		/// These nine lines are the same as timeRestartChat, line for line, but the two arrays are
		/// separate objects, so changing one leaves the other as it is.
		/// </summary>
		public static readonly string[] itemRestartChat = {"아쉽지?\n다시 시합해보자!\n너랑 달리니까 재밌어!",
			"다시 시합 하자!\n같이 달리니까 재밌다구!",
			"생각보다 어렵지?\n다시 시합해보자!\n재밌잖아!",
			"이제 손 좀 풀렸지?\nGO버튼 눌러봐!\n또 같이 달리자!",
			"아쉽지? 다시 해볼래?\n재밌게! 빠르게!\nGO~GO~GO~!!",
			"자! 다시 해보자!\n이번에야말로\n날 이겨 보라구!",
			"아쉽다!\n집중 해서 한 판 더?",
			"다시 해보자!\n시합 하는 거\n완전 재밌는데?",
			"같이 하니까 재밌다!\n우리 시합 녹화해서\n자랑도 해봐!"
		};
		/// <summary>
		/// This array has 8 entries, and only index 4 holds a {0} slot, for the item name;
		/// itemReadyChat above uses {0} in every entry. Passing the same argument to every line
		/// does no harm, because string.Format ignores arguments no slot uses. itemNames holds a
		/// default entry that a caller can use when an item key is absent.
		/// </summary>
		public static readonly string[] itemLoseChat = {"나보다 많이 모았다고?\n이럴 수가...",
			"말도 안돼!\n내가 지다니!",
			"내가 지다니!\n인정 못 해!\n아니, 안 해!",
			"거짓말이야!\n이건 꿈일거야!\n에잇, 깨어나라구!",
			"전생에 {0}만 모았어?\n완전 잘하잖아? 쳇!",
			"내가 졌다고?!\n그럴 리 없어!\n내가 2등이라니..",
			"칫! 내가 지다니..\n오늘 컨디션이 안 좋았어",
			"쳇! 난 지지 않았어!\n왜 눈에서 땀이 나지.."
		};
		/// <summary>
		/// This array has 6 entries.
		/// </summary>
		public static readonly string[] itemWinChat = {"나이스! 좋았어!\n역시 1등은 나라구!",
			"후후훗, 거 봐,\n내가 1등이랬지?",
			"역시 난 잘 모은다니까!\n아~식은 죽 먹기!",
			"아싸, 아싸~!\n역시 내가 최고라고!",
			"내가 이겼어~!\n후후후 너도 나쁘진 않았어",
			"아~ 계속 1등만 하니까\n조금 피곤한 걸? 후훗"
		};
		/// <summary>
		/// This array has 5 entries.
		/// </summary>
		public static readonly string[] itemDrawChat = {"휴! 동점이라니!\n재밌는 승부였어\n다음 번엔 내가 이긴다!",
			"동점이라구?\n재밌네! 다시 하면\n무조건 이길거야!",
			"동점은 처음이야!\n나 만큼 잘 하는 사람은\n처음 봐!",
			"와우! 나랑 비겼다고?\n너 좀 하잖아? 인정!",
			"동점이면 공동 우승?!\n다시 하면\n내가 당연히 이길 걸?"
		};

		//몬스터 설명 상황별
		public static readonly string[] monsterReadyChat = {"{0} 잡기 시합하자!\n준비 됐어?\n난 1등 할 준비 끝!",
			"{0} 좀 잡아 봤어?\n나만큼 많이는\n못 잡을 걸?",
			"어서 와!\n{0} 잡기 시합하자!\n 레디~ GO!",
			"{0} 잡기 대회\n챔피언이 나야!!\n날 이길 수 있을까?",
			"어서 와!\n{0} 잡기 시합이야!\n재밌게 겨뤄 보자구!"
		};
		/// <summary>
		/// This array has 9 entries and is close to itemRestartChat, but index 1 has other line
		/// breaks and index 6 has an extra line, so an edit to one set is not carried over to the
		/// others.
		/// </summary>
		public static readonly string[] monsterRestartChat = {"아쉽지?\n다시 시합해보자!\n너랑 달리니까 재밌어!",
			"다시 시합 하자!\n같이 달리니까\n재밌다구!",
			"생각보다 어렵지?\n다시 시합해보자!\n재밌잖아!",
			"이제 손 좀 풀렸지?\nGO버튼 눌러봐!\n또 같이 달리자!",
			"아쉽지? 다시 해볼래?\n재밌게! 빠르게!\nGO~GO~GO~!!",
			"자! 다시 해보자!\n이번에야말로\n날 이겨 보라구!",
			"아쉽다!\n집중 해서 한 판 더?\n화이팅!",
			"다시 해보자!\n시합 하는 거\n완전 재밌는데?",
			"같이 하니까 재밌다!\n우리 시합 녹화해서\n자랑도 해봐!"
		};
		/// <summary>
		/// Of these 7 entries only index 4 takes {0}, the monster name. monsterNames maps it from
		/// keys such as SlimeBasic and has a default entry that a caller can use when a key is
		/// missing.
		/// </summary>
		public static readonly string[] monsterLoseChat = {"나보다 많이 잡았다고?\n이럴 수가!",
			"말도 안돼!\n내가 지다니!",
			"쳇! 내가 지다니!\n다음엔 내가 이길 거야!",
			"거짓말이야!\n이건 꿈일거야!\n에잇, 깨어나라구!",
			"전생에 {0}만 잡았어?\n왜 이렇게 잘 잡아?\n쳇!",
			"칫! 내가 지다니..\n오늘 컨디션이 안 좋았어",
			"쳇! 난 지지 않았어!\n..눈에서 땀이 나네..."
		};
		/// <summary>
		/// monsterWinChat holds the same six lines as itemWinChat, in a separate array.
		/// </summary>
		public static readonly string[] monsterWinChat = {"나이스! 좋았어!\n역시 1등은 나라구!",
			"후후훗, 거 봐,\n내가 1등이랬지?",
			"역시 난 잘 모은다니까!\n아~식은 죽 먹기!",
			"아싸, 아싸~!\n역시 내가 최고라고!",
			"내가 이겼어~!\n후후후 너도 나쁘진 않았어",
			"아~ 계속 1등만 하니까\n조금 피곤한 걸? 후훗"
		};
		/// <summary>
		/// This array has 5 entries and differs from itemDrawChat only at index 2.
		/// </summary>
		public static readonly string[] monsterDrawChat = {"휴! 동점이라니!\n재밌는 승부였어\n다음 번엔 내가 이긴다!",
			"동점이라구?\n재밌네! 다시 하면\n무조건 이길거야!",
			"동점은 처음이야!\n나 만큼 잘 잡는 사람은\n처음 봐!",
			"와우! 나랑 비겼다고?\n너 좀 하잖아? 인정!",
			"동점이면 공동 우승?!\n다시 하면\n내가 당연히 이길 걸?"
		};
	}
}
