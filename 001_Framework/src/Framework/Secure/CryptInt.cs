using System;

namespace Framework.Secure
{
    /// <summary>
    /// An int kept in memory XOR-ed with a key that changes on every write; the default value is 0.
    /// </summary>
    [Serializable]
    public struct CryptInt
    {
        private static readonly Random _keys = new Random();

        private int _key;
        private int _encrypted;

        public int Value
        {
            get { return _encrypted ^ _key; }
            set
            {
                _key = _keys.Next();
                _encrypted = value ^ _key;
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
