using System;
using System.Collections.Generic;

namespace Wormhole.Common
{
    /// <summary>
    /// Plain texts for the engine's error numbers.
    /// </summary>
    public static class StatusMessages
    {
        private static Dictionary<int, string> errors = new Dictionary<int, string>()
        {
            { 0, "No error" },
        };

        public static string TranslateError(int ErrNo)
        {
            string text;
            if (errors.TryGetValue(ErrNo, out text))
            {
                return text;
            }
            return "Unknown error";
        }
    }
}
