namespace sybelio
{
    public static class BitsUtils
    {
        /// <summary>
        /// Number of 1 bits in the value.
        /// </summary>
        public static int CountSetBits(uint value)
        {
            int count = 0;
            while (value != 0)
            {
                // Clears the lowest set bit.
                value &= value - 1;
                ++count;
            }
            return count;
        }
    }
}
