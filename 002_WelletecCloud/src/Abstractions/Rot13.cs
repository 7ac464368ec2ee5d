namespace Welletec.Cloud.Abstractions
{
    public static class Rot13
    {
        /// <summary>
        /// Rotates every latin letter by 13 places; other characters stay. Applying it twice gives the input back.
        /// </summary>
        public static string Transform(string text)
        {
            if (text == null)
            {
                return null;
            }

            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                if (c >= 'a' && c <= 'z')
                {
                    chars[i] = (char)('a' + (c - 'a' + 13) % 26);
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    chars[i] = (char)('A' + (c - 'A' + 13) % 26);
                }
            }

            return new string(chars);
        }
    }
}
