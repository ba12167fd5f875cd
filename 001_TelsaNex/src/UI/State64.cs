/*
 * Works like State32's mask-based flags but over a long. The constructor takes an int, which is
 * sign-extended, so a negative value also sets all upper 32 bits.
 */
namespace TelsaNex.UI
{
    internal struct State64
    {
        private long _value;

        public State64(int value)
        {
            _value = value;
        }

        public long Value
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

        public bool this[long index]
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
