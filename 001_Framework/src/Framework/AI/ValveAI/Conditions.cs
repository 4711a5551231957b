using System.Collections.Generic;

namespace Framework.AI.ValveAI
{
    /// <summary>
    /// The condition ids set this AI step, matched against a schedule's interrupts.
    /// </summary>
    public class Conditions
    {
        private readonly List<int> _items = new List<int>();

        public int Count
        {
            get { return _items.Count; }
        }

        public int this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(int condition)
        {
            _items.Add(condition);
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
