/*
 * Escapes LIKE wildcards by bracketing them, replacing "[" first so that the inserted brackets are
 * not escaped again.
 */
namespace Evmeto.AtriumService.Domain {

    public static class StringMixins {

        public static string EscapeWildcards(this string value) {
            return value.Replace("[", "[[]")
                .Replace("%", "[%]")
                .Replace("_", "[_]");
        }
    }
}
