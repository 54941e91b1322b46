namespace Norrano.EnvironemntControl.DataStructure
{
    /// <summary>
    /// Splits a text at the first separator: the part before it and the rest after it. Without a
    /// separator the whole text is the first part and the rest is empty.
    /// </summary>
    internal static class StringToken
    {
        public static void Split(string text, string separator, ref string first, ref string rest)
        {
            int index = text.IndexOf(separator, System.StringComparison.Ordinal);
            first = (index < 0) ? text : text.Substring(0, index);
            rest = (index < 0) ? string.Empty : text.Substring(index + separator.Length);
        }
    }
}
