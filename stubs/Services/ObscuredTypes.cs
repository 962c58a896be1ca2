// Stand-in for the anti-cheat in-memory value types (CodeStage.AntiCheat.ObscuredTypes): only what
// the game's scripts use. The stand-in keeps the plain value; there is no masking.

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>An int that converts to and from int implicitly; arithmetic and comparisons go through int.</summary>
    public struct ObscuredInt
    {
        private readonly int _value;

        private ObscuredInt(int value)
        {
            _value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value._value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }

        public string ToString(string format)
        {
            return _value.ToString(format);
        }
    }

    /// <summary>A string that converts to and from string implicitly; == and != go through string.</summary>
    public struct ObscuredString
    {
        private readonly string _value;

        private ObscuredString(string value)
        {
            _value = value;
        }

        public static implicit operator ObscuredString(string value)
        {
            return new ObscuredString(value);
        }

        public static implicit operator string(ObscuredString value)
        {
            return value._value;
        }

        /// <summary>The value, or "" for an unset value (the string cast gives null there).</summary>
        public override string ToString()
        {
            return _value ?? string.Empty;
        }
    }
}
