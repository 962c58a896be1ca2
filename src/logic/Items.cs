/*
 * Keeps a fixed-size inventory of named item stacks, a boost shop that reserves and pays for
 * boosts, and the on/off timers for each boost during a run. Bag changes slots only through Add.
 * After each change it tells every registered FuncUpdateBag listener the slot index, the name and
 * the new count. BoostShop works in two steps: reserve checks that the boost can be paid for, or
 * opens a coin-purchase popup, and buy then pays with an owned boost item or with coins and turns
 * the boost on through the stage's Boosts. Boosts keeps one BoostData per Type and is advanced by
 * update with the current sequence. It reports starts, ends and near-end alerts through its two
 * ChangeNotifiers.
 */
using System;
using System.Collections.Generic;
using misc;
using phys;
using UnityEngine;

namespace logic
{
    public class Bag
    {
        /// <summary>
        /// Listener signature; it receives the changed slot's index together with that slot's name
        /// and count as they are after the change.
        /// </summary>
        public delegate void FuncUpdateBag(int slotIndex, string itemName, uint itemCnt);

        /// <summary>
        /// A single stack. A count of 0 marks the slot as free for Add, whatever name it still
        /// holds.
        /// </summary>
        class Slot
        {
            public string name;
            public uint count;

            public Slot()
            {
            }
        }

        /// <summary>
        /// Built by setSize. Its Count is the bag size, and the slot indices passed to listeners
        /// index into it.
        /// </summary>
        List<Slot> _slots;
        /// <summary>
        /// Listeners only accumulate, with no removal, and every one runs on each change in the
        /// order it was registered.
        /// </summary>
        List<FuncUpdateBag> _funcsUpdateBag = new List<FuncUpdateBag>();

        public Bag(int size)
        {
            setSize(size);
        }

        /// <summary>
        /// Returns false and changes nothing when howMany exceeds one slot's capacity or when no
        /// slot can take the whole amount. A single call never splits howMany across slots.
        /// </summary>
        public bool Add(string name, uint howMany)
        {
            if (howMany > Common.slotCapacity)
            {
                return false;
            }

            // 1. 동일한 것 찾아서 넣기
            for (int i = 0; i < _slots.Count; i++)
            {
                Slot slot = _slots[i];
                // Items stack into the first same-named slot where the total still fits. If
                // capacity were 10, a slot holding 8 would accept 2, but a request for 3 would
                // move on to other same-named slots and then to an empty one.
                if (slot.name == name && slot.count + howMany <= Common.slotCapacity)
                {
                    slot.count += howMany;
                    foreach (var f in _funcsUpdateBag)
                    {
                        f(i, slot.name, slot.count);
                    }
                    return true;
                }
            }

            // 2. 빈 칸에 넣기
            for (int i = 0; i < _slots.Count; i++)
            {
                Slot slot = _slots[i];
                // Only reached when no same-named slot has room, so a second stack of the same
                // name can start here.
                if (slot.count == 0)
                {
                    slot.name = name;
                    slot.count = howMany;
                    foreach (var f in _funcsUpdateBag)
                    {
                        f(i, slot.name, slot.count);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Changes no slot. It replays the current state of every slot, empty ones included, to
        /// each listener.
        /// </summary>
        public void resetBag()
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                Slot slot = _slots[i];
                foreach (var f in _funcsUpdateBag)
                {
                    f(i, slot.name, slot.count);
                }
            }
        }

        /// <summary>
        /// Discards all existing slots and their contents without notifying listeners. Call
        /// resetBag afterwards if listeners must see the empty slots.
        /// </summary>
        public void setSize(int size)
        {
            _slots = new List<Slot>(size);
            for (int i = 0; i < size; i++)
            {
                _slots.Insert(i, new Slot() { });
            }
        }

        /// <summary>
        /// Sums the counts of every slot with this name, so an item split across several stacks is
        /// totalled. A name that is not in the bag gives 0.
        /// </summary>
        public uint getCount(string name)
        {
            uint count = 0;
            foreach (var slot in _slots)
            {
                if (slot.name == name)
                {
                    count += slot.count;
                }
            }
            return count;
        }

        public void pushFuncUpdateBag(FuncUpdateBag funcUpdateBag)
        {
            _funcsUpdateBag.Add(funcUpdateBag);
        }
    }

    public class BoostShop
    {
        public static readonly int boostCount = 3;

        Stage _stage;
        /// <summary>
        /// Type.COUNT is the "nothing reserved" value that buy checks for; the constructor and
        /// cancel set it.
        /// </summary>
        Boosts.Type _reserved = Boosts.Type.COUNT;

        public BoostShop(Stage stage)
        {
            _stage = stage;
            cancel();
        }

        public void cancel()
        {
            _reserved = Boosts.Type.COUNT;
        }

        public Boosts.Type getReserved()
        {
            return _reserved;
        }

        /// <summary>
        /// Owning at least one of the boost reserves it without checking coins. Otherwise the coin
        /// balance must cover the price. On a shortfall, for example a price of 300 with 120 coins,
        /// which gives 180, the buy-coins popup is raised with that amount and actAfterRefill, and
        /// nothing is reserved.
        /// </summary>
        public bool reserve(Boosts.Type type, VoidFunc actAfterRefill)
        {
            string name = Boosts.Names[(int)type];
            int amount = _stage.getBoostAmount(name);
            if (amount > 0)
            {
                _reserved = type;
                return true;
            }

            int cur = _stage.getVillageCoins();
            int need = Common.boostPrices[(int)type];
            int shortfall = need - cur;

            if (shortfall > 0)
            {
                _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.BUYCOINS, shortfall, actAfterRefill, null);
                return false;
            }

            _reserved = type;
            return true;
        }

        /// <summary>
        /// Ownership and coins are checked again because they may have changed since reserve, and
        /// an owned boost item is spent before any coins. _reserved stays set after a purchase;
        /// only cancel clears it.
        /// </summary>
        public bool buy()
        {
            if (_reserved == Boosts.Type.COUNT)
            {
                return false;
            }

            Boosts.Type type = _reserved;
            string name = Boosts.Names[(int)type];
            int amount = _stage.getBoostAmount(name);
            if (amount > 0)
            {
                _stage.subBoosts(name, 1);
            }
            else
            {
                int cur = _stage.getVillageCoins();
                int need = Common.boostPrices[(int)type];
                if (cur < need)
                {
                    return false;
                }
                else
                {
                    // subVillageCoins can still refuse after the balance check. In that case the
                    // boost is not activated and no analytics are sent.
                    if (!_stage.subVillageCoins(need))
                    {
                        return false;
                    }
                    AnalyticsData.consumeCoins(need, 0, 1);
                    AnalyticsManager.newResourceEventBuyBoost(name, need);
                }
            }

            activateBoost(type);

            PortalToGame.Stage current = PortalToGame.CurrentStage;
            AnalyticsManager.newDesignEventUseBoost(current.chapter.id, current.id, name);

            return true;
        }

        /// <summary>
        /// Each case passes a duration of 0, which turnOn treats as lasting until the hero dies
        /// rather than expiring by time. Type.COUNT falls through to default and does nothing.
        /// </summary>
        void activateBoost(Boosts.Type type)
        {
            switch (type)
            {
                case Boosts.Type.MAGNET:
                    _stage.Game.boosts.turnOn(Boosts.Type.MAGNET, 0);
                    break;
                case Boosts.Type.INVINCIBILITY:
                    _stage.Game.boosts.turnOn(Boosts.Type.INVINCIBILITY, 0);
                    break;
                case Boosts.Type.DOUBLECOINS:
                    _stage.Game.boosts.turnOn(Boosts.Type.DOUBLECOINS, 0);
                    break;
                case Boosts.Type.SHIELD:
                    _stage.Game.boosts.turnOn(Boosts.Type.SHIELD, 0);
                    break;
                default:
                    break;
            }
        }
    }

    public class Boosts
    {
        /// <summary>
        /// Indexed by (int)Type, so this order must match the enum. COUNT has no name.
        /// </summary>
        public static string[] Names = { "boostMaget", "boostInvincibility", "boostDoubleCoins", "boostShield" };
        public enum Type
        {
            /// <summary>
            /// COUNT is also the number of real boosts, the size of the array, and BoostShop's
            /// empty reservation.
            /// </summary>
            MAGNET, INVINCIBILITY, DOUBLECOINS, SHIELD, COUNT,
        }
        class BoostData
        {
            public bool on;
            public bool overAlertOn;
            /// <summary>
            /// Last sequence at which a timed boost stays on; uint.MaxValue means it never expires
            /// by time.
            /// </summary>
            public uint overSeq;
            public uint overAlertSeq;
            /// <summary>
            /// Set for untimed boosts. update switches such a boost off once the hero is dead.
            /// </summary>
            public bool overAfterDead;

            public BoostData()
            {
                on = false;
                overAlertOn = false;
                overSeq = uint.MaxValue;
                overAlertSeq = uint.MaxValue;
                overAfterDead = false;
            }
        }
        /// <summary>
        /// One entry per Type, indexed by (int)Type and replaced by reset.
        /// </summary>
        BoostData[] _boosts;
        /// <summary>
        /// Called with the boost index whenever a boost turns on or off.
        /// </summary>
        public ChangeNotifier BoostChange = new ChangeNotifier();
        /// <summary>
        /// Called with the boost index at most once per timed activation, when the boost enters its
        /// last three seconds.
        /// </summary>
        public ChangeNotifier BoostOverAlert = new ChangeNotifier();
        Stage _stage;

        public Boosts(Stage stage)
        {
            _stage = stage;
            reset();
        }

        /// <summary>
        /// Returns false and changes nothing if the boost is already on, so an active boost's timer
        /// is not extended. Sequences count from the stage's current one: with a fixedDeltaTime of
        /// 0.02, a 10 s boost ends at +500 and alerts at +350. A duration of 3 s or less alerts at
        /// the next update.
        /// </summary>
        public bool turnOn(Type boost, float secDuration = 0)
        {
            BoostData data = _boosts[(int)boost];
            if (data.on)
            {
                return false;
            }

            data.on = true;
            // The timed branch leaves overAfterDead as it was, so it keeps any value set by an
            // earlier untimed activation.
            if (secDuration > 0)
            {
                data.overSeq = _stage.CurrentState.Sequence + (uint)(secDuration / Common.fixedDeltaTime);
                data.overAlertOn = false;
                float alertTime = System.Math.Max(secDuration - 3, 0);
                data.overAlertSeq = _stage.CurrentState.Sequence + (uint)(alertTime / Common.fixedDeltaTime);
            }
            else
            {
                data.overSeq = uint.MaxValue;
                data.overAlertOn = false;
                data.overAlertSeq = uint.MaxValue;
                data.overAfterDead = true;
            }

            switch (boost)
            {
                case Type.SHIELD:
                    // Turning the shield on also gives the hero one shield. turnOff does not take
                    // it away.
                    _stage.Hero.setShieldCount(1);
                    break;
            }

            BoostChange.call((int)boost);

            return true;
        }

        /// <summary>
        /// Does nothing when the boost is already off, so listeners only hear real changes.
        /// </summary>
        public void turnOff(Type boost)
        {
            BoostData data = _boosts[(int)boost];
            if (!data.on)
            {
                return;
            }

            data.on = false;

            BoostChange.call((int)boost);
        }

        public bool isOn(Type boost)
        {
            BoostData data = _boosts[(int)boost];
            return data.on;
        }

        /// <summary>
        /// Death handling runs first and expiry second. An untimed boost never expires here,
        /// because no seq exceeds uint.MaxValue.
        /// </summary>
        public void update(uint seq)
        {
            if (_stage.Hero.isDead())
            {
                for (int i = 0; i < (int)Type.COUNT; i++)
                {
                    BoostData data = _boosts[i];
                    if (data.overAfterDead)
                    {
                        if (data.on)
                        {
                            data.on = false;
                            BoostChange.call(i);
                        }
                    }
                }
            }

            for (int i = 0; i < (int)Type.COUNT; i++)
            {
                BoostData data = _boosts[i];
                if (!data.on)
                {
                    continue;
                }

                // The strict comparison keeps the boost on through overSeq itself and ends it on
                // the next step. Expiry is tested before the alert, so if both points have passed,
                // the boost ends without an alert.
                if (data.overSeq < seq)
                {
                    data.on = false;
                    BoostChange.call(i);
                }
                else if (!data.overAlertOn && data.overAlertSeq < seq)
                {
                    data.overAlertOn = true;
                    BoostOverAlert.call(i);
                }
            }
        }

        /// <summary>
        /// Also drops every listener on both notifiers. Only the constructor calls it, before any
        /// caller holds a reference to this object.
        /// </summary>
        void reset()
        {
            _boosts = new BoostData[(int)Type.COUNT];
            for (int i = 0; i < (int)Type.COUNT; i++)
            {
                _boosts[i] = new BoostData();
            }

            BoostChange.clear();
            BoostOverAlert.clear();
        }
    }
}
