/*
 * Publicly settable token validation settings: every check is on by default, with a fixed issuer,
 * audience and signing key that callers can overwrite before use.
 */
using System;

namespace FrameSDK.Configs
{
    public static class JWTConfig
    {
        #region Props
        public static bool ValidateIssuer { get; set; } = true;

        public static bool ValidateAudience { get; set; } = true;

        public static bool ValidateLifetime { get; set; } = true;

        public static bool ValidateIssuerSigningKey { get; set; } = true;

        public static bool RequireExpirationTime { get; set; } = true;

        public static string ValidIssuer { get; set; } = "norronor";

        public static string ValidAudience { get; set; } = "api";

        public static string IssuerSigningKey { get; set; } = "<ISSUER_SIGNING_KEY_PLACEHOLDER>";

        /// <summary>
        /// Stored as seconds, so the default is 300.
        /// </summary>
        public static double ClockSkew { get; set; } = TimeSpan.FromMinutes(5).TotalSeconds;

        /// <summary>
        /// Has no default and stays null until set.
        /// </summary>
        public static long? ExpiresMinutes { get; set; }
        #endregion
    }
}
