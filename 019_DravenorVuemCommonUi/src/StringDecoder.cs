/// <summary>
/// Stands where the code's hidden strings were decoded. Their table is not part of the sources,
/// and this does not decode: it hands back the number it is given, as text.
/// </summary>
internal static class StringDecoder
{
    internal static string Decode(int id)
    {
        return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
