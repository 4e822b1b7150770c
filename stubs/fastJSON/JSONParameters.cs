// Stand-in for fastJSON's JSONParameters: the serializer options the stand-in JSON class honours (same defaults as fastJSON).
namespace fastJSON
{
    public sealed class JSONParameters
    {
        public bool SerializeNullValues = true;
        public bool UseUTCDateTime = true;
        public bool DateTimeMilliseconds = false;
        public bool ShowReadOnlyProperties = false;
        // Names are always matched case-insensitively as a fallback (Newtonsoft.Json behaviour), whatever this says.
        public bool IgnoreCaseOnDeserialize = false;
        public bool UseEscapedUnicode = true;
        public bool UseValuesOfEnums = false;
        // Accepted for compatibility; "$type"/"$types" extensions are never written and are ignored when read.
        public bool UseExtensions = true;
        public bool EnableAnonymousTypes = false;
    }
}
