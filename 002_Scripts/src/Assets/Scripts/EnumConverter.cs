using System;

namespace Assets.Scripts
{
    // turns a member's name back into the enum member
    public static class EnumConverter<T> where T : struct
    {
        public static T Convert(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
