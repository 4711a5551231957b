// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types: ObscuredInt and ObscuredBool hold a plain int and bool.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        /// <summary>
        /// In this stub the value is kept as a plain int, unlike the toolkit, which keeps it
        /// encrypted in memory so that memory scanners cannot find it.
        /// </summary>
        int _value;

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt { _value = value };
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value._value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }

    [Serializable]
    public struct ObscuredBool
    {
        bool _value;

        public bool Value
        {
            get { return _value; }
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool { _value = value };
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value._value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
