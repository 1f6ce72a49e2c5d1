/*
 * Groups protocol-wide constants in one class: numeric keys for server-side values, chat channel
 * kinds, a country selector, and version numbers for authentication, platforms and distribution
 * channels. The class holds no state, so other code reads these values directly.
 */
namespace TELRELIN.Network.Protocols
{
    public class ALL_DEFINE
    {
        /// ====================================================
        /// COMMON
        /// ====================================================
        public enum SERVER_VALUE : uint //server_value.server
        {
            /// <summary>
            /// Keys are numbered explicitly from 1, so 0 names no key.
            /// </summary>
            DIARY_RESET = 1,
            WEEK_RESET = 2,
            MONTH_RESET = 3,
            NOLOGIN_LONG = 4,
            INVITE_ID = 5,	//邀请玩家ID
        };

        /// <summary>
        /// Backed by byte, so the values run from NORMAL at 0 up to RADIO at 4.
        /// </summary>
        public enum CHAT_TYPE : byte
        {
            NORMAL,
            GUILD,
            SECRET,
            FRIEND,
            RADIO,
        };

        public enum COUNTRY_VERSION
        {
            TW = 0,
            JP = 1,
        };

        public const string PROJECT_NAME = "ests";
        public const ulong AUTH_VERSION = 2;
        public const uint VERSION_CODE_ANDROID = 22;
        public const uint VERSION_CODE_IOS = 1000020;

        /// <summary>
        /// Each channel has its own distinct version code.
        /// </summary>
        public const uint VERSION_CODE_CH_BILIBILI = 1001;
        public const uint VERSION_CODE_CH_SHAREJOY = 2001;
        public const uint VERSION_CODE_CH_UC = 3000;
        public const uint VERSION_CODE_CH_BAIDU = 4000;
        public const uint VERSION_CODE_CH_MI = 5000;
        public const uint VERSION_CODE_CH_CH360 = 6000;
        public const uint VERSION_CODE_CH_CH178 = 7001;
        public const uint VERSION_CODE_CH_SINA = 8000;
        public const uint VERSION_CODE_CH_LJ = 9001;
        public const uint VERSION_CODE_CH_CH766 = 10000;
        public const uint VERSION_CODE_CH_PTBUS = 11000;
        public const uint VERSION_CODE_CH_WDJ = 12000;

        /// <summary>
        /// As a const, JP (value 1) is fixed at compile time, so switching to TW needs a rebuild.
        /// </summary>
        public const COUNTRY_VERSION NOW_COUNTRY_VERSION = COUNTRY_VERSION.JP;
    }
}
