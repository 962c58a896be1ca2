/*
 * Holds the game's shared tuning values as static fields and derives the tempo-dependent motion
 * values from a chosen beat rate. Static initializers run once, top to bottom, so a field computed
 * from U or from heroRunningSpeed takes whatever value that field has at that moment.
 * heroRunningSpeed is still 0 then, so the magnet and tile speeds start at 0. resetBPM must run
 * before movement code reads timing or speed fields: it sets the step length, running speed and
 * jump constants for one beat rate, then recomputes timeUnitDelta and every speed derived from
 * heroRunningSpeed. reserveLogicObjects separately asks each pooled entity type to reserve its
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace logic
{
	public static class Common
	{
		public static Version version = new Version ();
		public static string levelVersion = "1.3-160924";
		public static string moduleVersion = "0.5-160525";

		//--------------------------------------------------------------------------------------
		// 개발 설정
		//--------------------------------------------------------------------------------------
		public static float speedScale = (Settings.superSpeed ? 10f : 2f);

		//--------------------------------------------------------------------------------------
		// 이동 관련
		//--------------------------------------------------------------------------------------
		public static float fixedDeltaTime = 0;
		/// <summary>
		/// Stays 0 until resetBPM assigns it, and every speed below that multiplies it is only
		/// meaningful after that call.
		/// </summary>
		public static float heroRunningSpeed = 0;
		/// <summary>
		/// Only the default branch of resetBPM assigns this, so for beat rates 128, 150 and 200 it
		/// keeps whatever value it held before the call.
		/// </summary>
		public static float heroWalkingSpeed = 0;
		public static float timeToReachLane = 0;
		public static float extraHeightForJumpUp = 0;
		public static float initialHeightForJumpDown = 0;
		public static float longJumpCoef = 1f;
		/// <summary>
		/// Indices run 0 to 32. Only resetBPM's default branch writes indices 17 to 32; indices 0
		/// to 16 keep the array's default of 0.
		/// </summary>
		public static float[] doubleJumpCoefs = new float[33];
		/// <summary>
		/// highJumperCoef, monsterHighJumperCoef and airFrictionCoef are changed only in resetBPM's
		/// default branch; other beat rates leave them at their current values.
		/// </summary>
		public static float highJumperCoef = 0.5f;
		public static float monsterHighJumperCoef = 0.5f;
		public static float airFrictionCoef = 0.5f;
		public static float jumpDownEndCoef = 0.5f;
		public static float timeToPassThroughLane = 0;
		/// <summary>
		/// Set by resetBPM for each beat rate (45, 40, 30 or 16) and multiplied by fixedDeltaTime
		/// to give timeUnitDelta.
		/// </summary>
		public static uint seqUnitDelta = 0;
		/// <summary>
		/// Equals seqUnitDelta times fixedDeltaTime, so it is only valid after resetBPM has set
		/// both.
		/// </summary>
		public static float timeUnitDelta = 0;

		public static Vector3 gravity = Vector3.zero;
		public static Vector3 initialVelForOneLaneJump = Vector3.zero;

		public static float heroRestorationAccX = 12.5f;
		public static float heroAccSpeedXSmall = 0;
		public static float heroAccSpeedXBig = 0;
		public static float heroMaxAddSpeed = 0;

		public static float discreteRatio = 10000.0f;


		//--------------------------------------------------------------------------------------
		// 스케일에 따라서 변경할 값
		//--------------------------------------------------------------------------------------
		public static float U = 0.8f;		// 1.25f 가 1080픽셀에 해당하는 수치, 48이 레인의 가로 픽셀수
		/// <summary>
		/// A float copy of U taken at initialization; assigning U later does not change this or any
		/// other field already computed from U.
		/// </summary>
		public static float worldUnitWidth = U;

		// 카메라
		public static UnitPos cameraWidthUnitSize = 16u;
		/// <summary>
		/// Converts the UnitPos back to uint for the product: 0.8 times 16 gives a camera width of
		/// 12.8.
		/// </summary>
		public static float cameraWidth = U * (uint)cameraWidthUnitSize;
		public static float cameraHeight = 7.2f * 1.0f;
		public static float cameraInitialPosX = U * 2.0f;
		public static float cameraDampYTime = 0.08f;
		/// <summary>
		/// Divides by U twice: 0.125 / 0.8 / 0.8 is about 0.195.
		/// </summary>
		public static float cameraDampXTime = 0.125f / U / U;
		/// <summary>
		/// Starts at -0.8, but resetBPM overwrites it with a beat-rate-specific value on every
		/// call.
		/// </summary>
		public static float cameraDampXCompensation = -U * 1.0f;
		public static float cameraXDiffFromHero = U * 1.25f;

		public const int minEntityUnitSizeOutOfCamera = 5;

		// 레인
		public static int lanesCount = 5;
		public static float lanesInitialHeight = 1;
		/// <summary>
		/// 2.1 times 0.8 gives 1.68 between lanes; lanesSubYDistance below is a third of that,
		/// 0.56.
		/// </summary>
		public static float lanesYDistance = 1 * 2.1f * U;
		public static float lanesSubYDistance = lanesYDistance / 3f;
		public static float lanesYDistanceForVillage = 1 * 2.1f * U;

		public static float laneUnitWidth = U;
		public static float laneVerticalCenterHeight = 0.14f;
		public static float emptyLaneSideBufferWidth = U / 4.0f;
		public static uint extraLaneUnitSize = 2;

		// 벽면
		public static float wallsInitialHeight = 1;
		public static float wallUnitWidth = U * 2;
		//----------------------





		//--------------------------------------------------------------------------------------
		// 여기서 부턴 스케일에 따라서 변경하지 않을 값
		//--------------------------------------------------------------------------------------

		// 히어로
		public static int heroMaxTreeLife = 0;
		public static int heroMaxLife = 2;
		public static int heroStartLife = 1;
		public static uint heroWalkOverSeqCount = 2;
		public static float heroRadius = 0.4f;
		public static float heroTouchRadius = 0.45f;
		public static float heroTouchRadiusForItem = 0.61f;
		public static float heroInitialPosX = 0.0f;
		public static float heroInitialPosXForVillage = 3.5f;
		public static float heroBurningSec = 1.0f;
		public static float heroRespawnIntervalSec = 0.8f;
		public static float heroRestAfterRespawnSec = 1.0f;
		public static float heroInvincibleSec = 6.0f;
		public static float heroInvincibleSecForTutorial = 2.0f;
		public static float heroInvincibleSecAfterShield = 2.0f;
		public static float heroSpeedUpShoutTermSec = 0.5f;

		public static int heroStartPos = 11;
		public static int heroGoalPos = -16;
		/// <summary>
		/// Both end positions are offsets from the goal: -16 + 3 gives -13, and otherHeroEndPos is
		/// -13 + 3, which is -10.
		/// </summary>
		public static int heroEndPos = heroGoalPos + 3;
		public static int otherHeroEndPos = heroEndPos + 3;

		// 개체
		public static float basicItemRadius = 0.28f;
		public static float basicObstacleRadius = 0.2f;
		public static float basicMonsterRadius = 0.2f;
		public static float basicEquipmentRadius = 0.0f;
		public static float basicEffectRadius = 1.0f;

		// 보우능력
		public static int[] boostPrices = new int[] { 1000, 500, 200, 1000 };	// Magnet, Mushroom, Clock, RedClock
		public static float boostMagnetInitDist = 2.0f;
		public static float boostMagnetMaxDist = 8.0f;
		public static float boostMagnetCoef = 800.0f;
		/// <summary>
		/// Evaluates to 0 at initialization because heroRunningSpeed is still 0; resetBPM
		/// recomputes it with the same 3.5 factor.
		/// </summary>
		public static float boostMagnetMaxSpeed = heroRunningSpeed * 3.5f;

		// 장판
		public static float speedTileSpeed = heroRunningSpeed * 0.6f;
		public static float slowTileSpeed = -heroRunningSpeed * 0.6f;
		public static float speedTileSpeedForMonster = heroRunningSpeed * 0.25f;
		public static float slowTileSpeedForMonster = -heroRunningSpeed * 0.25f;

		// 게임 시스템 설정
		public static int maxRankValue = 100000;
		public static int stageMissionMaxGrade = 3;
		public static int basicMonsterHP = 1;

		// 공격 관련
		public static readonly Vector3 swordLocalPos = new Vector3 (0.8f, 0.2f, 0f);
		public static readonly float swordReach = 1.2f;
		public static readonly uint attackLogicFrameCount = 6;

		// 슬롯 시스템
		public static uint slotCapacity = 64;	// 2^6

		// 가방
		public static int bagCapacity = 9;

		// 오브젝트 풀링
		public static int reserveCountEffect = 20;
		public static int reserveCountItem = 100;
		public static int reserveCountEachObstacle = 100;
		public static int reserveCountEachMonster = 30;
		public static int reserveCountEachEquipment = 3;

		/// <summary>
		/// ObscuredInt from the anti-cheat library keeps the number encoded in memory and converts
		/// implicitly to and from int, so the literals here assign normally.
		/// </summary>
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt coinValueBit = 1;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt coinValueCoin = 5;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt coinValueRing = 10;

		public static int smallItemPixelWidth = 25;





		//--------------------------------------------------------------------------------------
		// 여기서 부턴 밸런스 값
		//--------------------------------------------------------------------------------------
		public static int minimumChapterHighScore = 10000;
		public static int minimumHighScore = 50000;

		// 점수 획득량
		public static int ScoreForOneCoin = 100;
		public static int ScoreForOneDist = 5;
		public static int ScoreForOneMonster = 100;

		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt CoinsForOneDia = 500;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt CoinsFromOneDia = 100;

		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt InitialBoostAmount = 3;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt InitialDiamonds = 15;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt InitialPlayHearts = 7;

		// 플레이 하트 회복
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt RefillPlayHeartsByWaiting = 5;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt RefillPlayHeartsByAd = 7;		// inf (회복 X), RefillPlayHeartsByWaiting (1~49)

		// 플레이 하트 구입
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt DiaCostForInfinitePlayHearts = 20000;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt DiaCostForRefillPlayHearts = 10;
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt RefillPlayHeartsByDias = 7;		// inf (회복 X), RefillPlayHeartsByWaiting (1~49)

		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt CoinsForGr01 = 300;

		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[][] DiaCostsForContinue = 
		{
			new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] {0, 0},
			new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] {1, 2, 5},
			new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] {3, 10, 30},
			new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] {5, 15, 50}, 
		};

		// 블루 하트 회복
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt DiaCostForRefillOneBlueHeart = 1;
		/// <summary>
		/// For each group key, every entry maps a current cost to the next cost, and the last entry
		/// maps to itself, so a chain stops growing there. For example, Gr02 runs 1, 2, 4, 7, 11,
		/// 16, 22, 29 and then stays at 29. Gr01 ends at 3 and Gr03 at 56.
		/// </summary>
		public static Dictionary<string, Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>> NextDiaCostForOneBlueHeart =
			new Dictionary<string, Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>> {
				{
					"Gr01", new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> {
						{ 1, 2 }, { 2, 3 }, { 3, 3 },
					}
				},
				{
					"Gr02", new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> {
						{ 1, 2 }, { 2, 4 }, { 4, 7 }, { 7, 11 }, { 11, 16 }, { 16, 22 }, { 22, 29 }, { 29, 29 },
					}
				},
				{
					"Gr03", new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> {
						{ 1, 2 }, { 2, 4 }, { 4, 7 }, { 7, 11 }, { 11, 16 }, { 16, 22 }, { 22, 29 }, { 29, 37 }, { 37, 46 }, { 46, 56 }, { 56, 56 },
					}
				},
			};

		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt CoinCostForRefillOneBlueHeart = 100;
		/// <summary>
		/// Same chain layout as the diamond table, with every value 100 times larger: Gr02 runs 100
		/// to 2900 and then holds at 2900.
		/// </summary>
		public static Dictionary<string, Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>> NextCoinCostForOneBlueHeart =
			new Dictionary<string, Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>> {
				{
					"Gr01", new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> {
						{ 100, 200 }, { 200, 300 }, { 300, 300 },
					}
				},
				{
					"Gr02", new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> {
						{ 100, 200 }, { 200, 400 }, { 400, 700 }, { 700, 1100 }, { 1100, 1600 }, { 1600, 2200 }, { 2200, 2900 }, { 2900, 2900 },
					}
				},
				{
					"Gr03", new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> {
						{ 100, 200 }, { 200, 400 }, { 400, 700 }, { 700, 1100 }, { 1100, 1600 }, { 1600, 2200 }, { 2200, 2900 }, { 2900, 3700 }, { 3700, 4600 }, { 4600, 5600 }, { 5600, 5600 },
					}
				}
			};
		
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt InitialBlueHearts = 3;

		// 기타
		public static long secTimeForRefillPlayHearts = 120;

		public static float probabilityForInterStageAd = 0.33f;
		public static int defaultAdFreeDiamondsInCoolTime = 3600;
		public static int defaultAdFreeDiamondsOutCoolTime = 600;
		/// <summary>
		/// Three times the in-cooldown value, 3600 * 3 = 10800.
		/// </summary>
		public static int defaultAdFreeDiamondsInCoolTimeLimit = 3600 * 3;
		public static int defaultMinimumCoinsForAdDoubleCoins = 200;
		public static int defaultSecWaitingTimeForReuseAdDoubleCoins = 1800;

		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredString cdnServer = "https://cdn.example";
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredString basicAPIKey = "YOUR_API_KEY";
		public static CodeStage.AntiCheat.ObscuredTypes.ObscuredString basicAPIServer = "https://api.example/prod";

		//--------------------------------------------------------------------------------------
		public static void reserveLogicObjects ()
		{
			// Calls each entity type's Reserve in this fixed order: effects, items, monsters,
			// obstacles, equipment.
			Effect.Reserve ();
			Item.Reserve ();
			Monster.Reserve ();
			Obstacle.Reserve ();
			Equipment.Reserve ();
		}

		/// <summary>
		/// Only 128, 150 and 200 are matched exactly. Any other value, including 0 or a negative
		/// number, takes the final branch. Each branch sets the step length, running speed, lane
		/// and jump timings, and camera compensation. The shared tail then derives timeUnitDelta
		/// and every heroRunningSpeed-based speed, so calling it again with another beat rate fully
		/// refreshes those derived values.
		/// </summary>
		public static void resetBPM (int bpm)
		{
			if (bpm == 128) {	// 16/128 = 0.125, 20 프레임이 2.5개 요소에 대응
				// 2.5 / 240 is about 0.0104 s per logic step. With seqUnitDelta 45, timeUnitDelta
				// becomes about 0.469 s.
				fixedDeltaTime = 2.5f / 240.0f;			// 16:15
				// With speedScale 2 and U 0.8: 2 * 0.8 * 32 / 15 is about 3.41.
				heroRunningSpeed = speedScale * U * 8.0f * 4.0f / 15.0f;	
				timeToReachLane = 0.39f;
				extraHeightForJumpUp = 0.09f;
				initialHeightForJumpDown = 0.06f;
				longJumpCoef = 0.73f;
				// Each branch sets the pass-through time 0.01 s longer than the time to reach a
				// lane.
				timeToPassThroughLane = timeToReachLane + 0.01f;
				seqUnitDelta = 45;

				cameraDampXCompensation = -U * 0.6f;
			}
			else if (bpm == 150) {	// 16/150 = 0.1066, 20 프레임이 2.133 요소에 대응
				// 0.01 s per step; with seqUnitDelta 40, timeUnitDelta is 0.4 s.
				fixedDeltaTime = 2.5f / 250.0f;			// 40:42
				heroRunningSpeed = speedScale * U * 2.5f;			
				timeToReachLane = 0.34f;
				extraHeightForJumpUp = 0.08f;
				initialHeightForJumpDown = 0.05f;
				longJumpCoef = 0.65f;
				timeToPassThroughLane = timeToReachLane + 0.01f;
				seqUnitDelta = 40;

				cameraDampXCompensation = -U * 0.4f;
			}
			else if (bpm == 200) {	// 16/200 = 0.08, 20 프레임이 1.6 요소에 대응
				// With seqUnitDelta 30, timeUnitDelta is 0.3 s.
				fixedDeltaTime = 0.01f;
				heroRunningSpeed = speedScale * U * 10.0f / 3.0f;			
				timeToReachLane = 0.25f;
				extraHeightForJumpUp = 0.1f;
				initialHeightForJumpDown = 0.06f;
				longJumpCoef = 0.73f;
				timeToPassThroughLane = timeToReachLane + 0.01f;
				seqUnitDelta = 30;

				// Unlike the other branches, this compensation also scales with speedScale: -0.8 *
				// 0.2 * 2 gives -0.32.
				cameraDampXCompensation = -U * 0.2f * speedScale;
			}
			else {		// 240
				// 1/64 = 0.015625 s per step; with seqUnitDelta 16, timeUnitDelta is exactly 0.25
				// s.
				fixedDeltaTime = 1.0f / 64.0f;
				// With speedScale 2 and U 0.8, running is 6.4 and walking is half of that, 3.2.
				heroRunningSpeed = speedScale * U * 8.0f / 2.0f;
				heroWalkingSpeed = speedScale * U * 8.0f / 4.0f;
				timeToReachLane = 0.22f;
				extraHeightForJumpUp = 0.16f;
				initialHeightForJumpDown = 0.04f;
				longJumpCoef = 0.57f;
				jumpDownEndCoef = 0.58f;

				// The endpoints are set first because the loop reads entries 17 and 31 on every
				// pass.
				doubleJumpCoefs [17] = 0.465f;
				doubleJumpCoefs [31] = 1.0f;
				doubleJumpCoefs [32] = 1.0f;
				// Linear interpolation across 14 steps from index 17 to index 31. For example, i =
				// 24 gives 0.465 + 0.535 * 7 / 14 = 0.7325.
				for (int i = 18; i < 31; i++) {
					float x = doubleJumpCoefs [17];
					float y = doubleJumpCoefs [31];
					float diff = y - x;
					doubleJumpCoefs [i] = x + diff * (i - 17) / 14.0f;
				}

				monsterHighJumperCoef = 1.39f;
				highJumperCoef = 2.5f;
				airFrictionCoef = 2.9525f;

				timeToPassThroughLane = timeToReachLane + 0.01f;
				seqUnitDelta = 16;

				cameraDampXCompensation = -U * 1.0f;
			}
			// Must come after the branch, because it reads both values the branch just assigned.
			timeUnitDelta = seqUnitDelta * fixedDeltaTime;

			// Runs after the branch and timeUnitDelta have been set, and before the speed-derived
			// fields are recomputed.
			misc.Math.build ();

			// Every speed from here down is a fixed multiple of the newly set heroRunningSpeed. At
			// 240 with speedScale 2, the magnet maximum is 22.4, the speed tile 6.4, the slow tile
			// -3.2, and the monster tiles ±1.6.
			boostMagnetMaxSpeed = heroRunningSpeed * 3.5f;
			speedTileSpeed = heroRunningSpeed;
			slowTileSpeed = -heroRunningSpeed * 0.5f;
			speedTileSpeedForMonster = heroRunningSpeed * 0.25f;
			slowTileSpeedForMonster = -heroRunningSpeed * 0.25f;

			// At a running speed of 6.4 these give 2.56, 5.76 and 7.68.
			heroAccSpeedXSmall = heroRunningSpeed * 0.4f;
			heroAccSpeedXBig = heroRunningSpeed * 0.9f;
			heroMaxAddSpeed = heroRunningSpeed * 1.2f;
		}
	}
}
