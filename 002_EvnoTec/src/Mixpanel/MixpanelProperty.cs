/*
 * String constants for the key names of event and profile properties, such as event, token,
 * distinct_id and time, kept on one sealed class so every caller uses the same spelling. Because
 * they are const, their values are compiled into each calling assembly, so changing one needs
 * those callers rebuilt.
 */
using JetBrains.Annotations;

namespace Mixpanel
{
    public sealed class MixpanelProperty
    {
        [PublicAPI]
        public const string Event = "event";

        [PublicAPI]
        public const string Token = "token";

        [PublicAPI]
        public const string DistinctId = "distinct_id";

        [PublicAPI]
        public const string Ip = "ip";

        [PublicAPI]
        public const string Time = "time";

        [PublicAPI]
        public const string IgnoreTime = "ignore_time";

        [PublicAPI]
        public const string FirstName = "first_name";

        [PublicAPI]
        public const string LastName = "last_name";

        [PublicAPI]
        public const string Name = "name";

        [PublicAPI]
        public const string Created = "created";

        [PublicAPI]
        public const string Email = "email";

        [PublicAPI]
        public const string Phone = "phone";

        [PublicAPI]
        public const string Alias = "alias";
    }
}
