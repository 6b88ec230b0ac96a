namespace Obrotro.Wem.JsonUtilities
{
    /// <summary>
    /// Reveals strings the product keeps hidden (the named-pipe names). The hidden form is not
    /// decoded here: the input is handed back as it is.
    /// </summary>
    public static class StringObfuscator
    {
        public static string Decrypt(string value)
        {
            return value;
        }
    }
}
