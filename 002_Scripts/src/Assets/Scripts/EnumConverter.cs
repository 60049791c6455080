using System;

namespace Assets.Scripts
{
    // turns a name back into the enum member; the platform reports achievement ids ("ACHIEVEMENT_ID_<Name>"),
    // so the part after the last "ACHIEVEMENT_ID_" is taken as the name
    public static class EnumConverter<T> where T : struct
    {
        private const string ACHIEVEMENT_ID_PREFIX = "ACHIEVEMENT_ID_";

        public static T Convert(string value)
        {
            int prefixAt = value.LastIndexOf(ACHIEVEMENT_ID_PREFIX, StringComparison.Ordinal);
            if (prefixAt >= 0)
            {
                value = value.Substring(prefixAt + ACHIEVEMENT_ID_PREFIX.Length);
            }
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
