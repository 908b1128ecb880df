/*
 * Records an int index for each distinct value, with a separate dictionary for each kind of value,
 * so a caller can check whether a value has been seen, fetch its index, or record a new one. A
 * float and a double with the same numeric value are kept in separate tables.
 */
using System;
using System.Collections.Generic;

namespace Tools.Metadata.Plist
{
    /// <summary>
    /// GetIndex throws KeyNotFoundException for a value that was never set, so callers check
    /// Contains first. SetIndex overwrites any earlier index for the same value.
    /// </summary>
    internal sealed class UniqueValueCache
    {
        private Dictionary<bool, int> booleans = new Dictionary<bool, int>();
        private Dictionary<long, int> integers = new Dictionary<long, int>();
        private Dictionary<float, int> floats = new Dictionary<float, int>();
        private Dictionary<double, int> doubles = new Dictionary<double, int>();
        private Dictionary<DateTime, int> dates = new Dictionary<DateTime, int>();
        /// <summary>
        /// A null string cannot be a key here; Contains, GetIndex and SetIndex all throw
        /// ArgumentNullException for it.
        /// </summary>
        private Dictionary<string, int> strings = new Dictionary<string, int>();
        
        public bool Contains(bool value)
        {
            return booleans.ContainsKey(value);
        }

        public bool Contains(long value)
        {
            return integers.ContainsKey(value);
        }

        public bool Contains(float value)
        {
            return floats.ContainsKey(value);
        }

        public bool Contains(double value)
        {
            return doubles.ContainsKey(value);
        }

        public bool Contains(DateTime value)
        {
            return dates.ContainsKey(value);
        }

        public bool Contains(string value)
        {
            return strings.ContainsKey(value);
        }

        public int GetIndex(bool value)
        {
            return booleans[value];
        }
        
        public int GetIndex(long value)
        {
            return integers[value];
        }

        public int GetIndex(float value)
        {
            return floats[value];
        }

        public int GetIndex(double value)
        {
            return doubles[value];
        }

        public int GetIndex(DateTime value)
        {
            return dates[value];
        }

        public int GetIndex(string value)
        {
            return strings[value];
        }

        public void SetIndex(bool value, int index)
        {
            booleans[value] = index;
        }

        public void SetIndex(long value, int index)
        {
            integers[value] = index;
        }

        public void SetIndex(float value, int index)
        {
            floats[value] = index;
        }

        public void SetIndex(double value, int index)
        {
            doubles[value] = index;
        }

        public void SetIndex(string value, int index)
        {
            strings[value] = index;
        }

        public void SetIndex(DateTime value, int index)
        {
            dates[value] = index;
        }
    }
}
