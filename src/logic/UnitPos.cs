/*
 * Wraps an unsigned count of lane units. A uint converts to it implicitly, while an int or long
 * needs an explicit cast. A position can be moved forward only by adding a uint length, and all
 * comparisons use the raw value.
 */
namespace logic
{
    /// <summary>
    /// A position along the stage in lane units (Common.worldUnitWidth each), counted from 0.
    /// </summary>
    public struct UnitPos
    {
        /// <summary>
        /// The position 0, built through the implicit uint conversion.
        /// </summary>
        public static readonly UnitPos NO_0 = 0u;

        readonly uint _value;

        UnitPos(uint value)
        {
            _value = value;
        }

        public static implicit operator UnitPos(uint value) { return new UnitPos(value); }
        /// <summary>
        /// The cast keeps the low 32 bits, so in unchecked code (UnitPos)(-1) becomes 4294967295.
        /// </summary>
        public static explicit operator UnitPos(int value) { return new UnitPos((uint)value); }
        public static explicit operator UnitPos(long value) { return new UnitPos((uint)value); }
        public static explicit operator uint(UnitPos pos) { return pos._value; }
        public static explicit operator int(UnitPos pos) { return (int)pos._value; }

        /// <summary>
        /// Both operand orders give the same sum, which wraps past uint.MaxValue in unchecked code.
        /// </summary>
        public static UnitPos operator +(UnitPos pos, uint length) { return new UnitPos(pos._value + length); }
        public static UnitPos operator +(uint length, UnitPos pos) { return new UnitPos(pos._value + length); }

        public static bool operator ==(UnitPos a, UnitPos b) { return a._value == b._value; }
        public static bool operator !=(UnitPos a, UnitPos b) { return a._value != b._value; }
        public static bool operator <(UnitPos a, UnitPos b) { return a._value < b._value; }
        public static bool operator >(UnitPos a, UnitPos b) { return a._value > b._value; }
        public static bool operator <=(UnitPos a, UnitPos b) { return a._value <= b._value; }
        public static bool operator >=(UnitPos a, UnitPos b) { return a._value >= b._value; }

        // The compiler asks for these two beside ==, which Obstacle compares positions with.
        public override bool Equals(object obj) { return obj is UnitPos && ((UnitPos)obj)._value == _value; }
        /// <summary>
        /// Equal positions give equal hashes, and values above int.MaxValue give negative hash
        /// codes.
        /// </summary>
        public override int GetHashCode() { return (int)_value; }
    }
}
