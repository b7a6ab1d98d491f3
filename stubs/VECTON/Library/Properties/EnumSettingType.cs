// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
namespace VECTON.Library.Properties
{
    /// <summary>
    /// Value type of an object setting. Core/ObjectSetting.cs compares and switches on the int
    /// IDSettingType with these names, so they are int constants.
    /// </summary>
    public static class EnumSettingType
    {
        public const int String = 1;
        public const int Int = 2;
        public const int Decimal = 3;
        public const int DateTime = 4;
        public const int Bool = 5;
        public const int Enum = 6;
        public const int IntArray = 7;
        public const int Binary = 8;
    }
}
