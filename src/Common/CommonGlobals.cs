namespace Common
{
    public class CommonGlobals
    {
        public const string MAJOR_VERSION = "7";
        public const string MINOR_VERSION = "1";
        public const string TYPE_VERSION = "2";
        public const string BUILD_VERSION = "1";
        public const string SETUP_VERSION = MAJOR_VERSION + "." + MINOR_VERSION + "." + TYPE_VERSION + "." + BUILD_VERSION;
    }
}
