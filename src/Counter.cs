/*
 * Keeps a private count that callers raise by one and read back.
 */
namespace VimNetWork
{
    public class Counter
    {
        private int _value;

        public void Increment()
        {
            _value++;
        }

        public int GetValue()
        {
            return _value;
        }
    }
}
