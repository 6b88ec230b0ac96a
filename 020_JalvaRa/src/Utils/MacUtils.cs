namespace JalvaRa.Utils
{
    public class MacUtils
    {
        /// <summary>
        ///     Four character codes are usually represented in single quotes to the C compiler because there is no native type in
        ///     the C compiler to
        ///     represent these values. So when you see 'CDes' you should read it as a single 32-bit value, known as a 4-character
        ///     value, where
        ///     the C,D,e and s characters are first, second, third, and fourth bytes of that number.
        /// </summary>
        /// <param name="first">First byte</param>
        /// <param name="second">Second byte</param>
        /// <param name="third">Third byte</param>
        /// <param name="forth">Forth byte</param>
        public static uint CreateFourCharCode(byte first, byte second, byte third, byte forth)
        {
            // Packs the bytes big-endian with first as the high byte; e.g. 'C','D','e','s' gives
            // 0x43446573.
            return (uint) first << 24 | (uint) second << 16 | (uint) third << 8 | forth;
        }
        }
}
