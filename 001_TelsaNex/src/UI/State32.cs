/*
 * Stores an int of bit flags whose indexer takes a mask, not a bit number: this[0x4] = true sets
 * bit 2, and reading a multi-bit mask is true if any of its bits is set.
 */
namespace TelsaNex.UI
{
    internal struct State32
    {
        private int _value;

        public State32(int value)
        {
            _value = value;
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public bool this[int index]
        {
            get
            {
                return ((_value & index) != 0);
            }
            set
            {
                if (value == true)
                {
                    _value |= index;
                }
                else
                {
                    _value &= ~index;
                }
            }
        }
    }
}
