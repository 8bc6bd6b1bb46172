namespace AdvancedToolsBL
{
    public enum P1State
    {
        Unknown,//P1 state unknown - need query
        NotQueried,//No need to query P1 state
        /// <summary>
        /// Explicit values continue from the implicit 0 and 1 of the first two.
        /// </summary>
        Valid = 0x2,//P1state properly queries as valid
        Invalid = 0x3,//P1state properly queries as invalid
    }
}
