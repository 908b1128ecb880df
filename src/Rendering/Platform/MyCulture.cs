/*
 * MyCulture pairs a language code and a region code with a .NET CultureInfo. Empty codes are
 * filled in from a system instance that is built lazily. The culture lookup tries "lang-reg", then
 * "lang" alone, then the current culture. classInit runs once, on the first constructor or static
 * getter call, and builds the shared system and invariant instances. It does this by calling the
 * constructor recursively. The static helpers sort region or script codes into case-sensitive
 * groups.
 */
namespace Rendering.Platform {
    using System.Globalization;

    public class MyCulture {
        public string   languageCode;
        public string   regionCode;
        private static bool classInitted = false;
        private static MyCulture invariantCulture;
        private static MyCulture systemCulture;
        private CultureInfo   cultureInfo;

        public MyCulture(string languageCode, string regionCode) {
            classInit();

            this.languageCode = languageCode;
            this.regionCode   = regionCode;

            // systemCulture is null only while classInit is building the system instance itself,
            // so that first construction uses its own codes unchanged.
            string lang = (languageCode.Length == 0 && systemCulture != null) ? systemCulture.languageCode : languageCode;
            string reg  = (regionCode.Length   == 0 && systemCulture != null) ? systemCulture.regionCode   : regionCode;

            // The first lookup throws if "lang-reg" is not a known culture name; the code then
            // tries the language alone, and finally falls back to the current culture.
            try {
                cultureInfo = CultureInfo.GetCultureInfo(lang + "-" + reg);
            } catch {
                try {
                    cultureInfo = CultureInfo.GetCultureInfo(lang);
                } catch {
                    cultureInfo = CultureInfo.CurrentCulture;
                }
            }
        }

        private static string fetchSystemLanguage() {
            // TwoLetterISOLanguageName is tried first; the Name fallback keeps the text before the
            // first hyphen, so "en-US" gives "en".
            string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (lang != null && lang.Length != 0) {
                return lang;
            }

            lang = CultureInfo.CurrentCulture.Name;
            if (lang != null && lang.Length != 0) {
                int index = lang.IndexOf('-');
                if (index > 0) {
                    return lang.Substring(0, index);
                }
                return lang;
            }

            return "";
        }

        private static string fetchSystemRegion() {
            // The region is the text after the last hyphen, so "zh-Hant-TW" gives "TW". A name
            // with no hyphen is returned whole.
            string lang = CultureInfo.CurrentCulture.Name;
            if (lang != null && lang.Length != 0) {
                int index = lang.LastIndexOf('-');
                if (index > 0) {
                    return lang.Substring(index+1);
                }
                return lang;
            }

            return "";
        }

        private static void classInit() {
            if (classInitted) {
                return;
            }
            // The flag is set before any instance is built, because the constructor calls
            // classInit; setting it later would recurse without end.
            classInitted = true;

            string systemLang = fetchSystemLanguage();
            string systemReg  = fetchSystemRegion();
            systemCulture      = new MyCulture(systemLang, systemReg);
            // This replaces the culture found by name with CurrentCulture itself, so the system
            // instance matches the running culture exactly.
            systemCulture.cultureInfo = CultureInfo.CurrentCulture;

            // The invariant instance keeps empty codes, so its getters report the system's codes,
            // while its cultureInfo is overwritten with the invariant culture.
            invariantCulture             = new MyCulture("", "");
            invariantCulture.cultureInfo = CultureInfo.InvariantCulture;
        }

        public static MyCulture getInvariantCulture() {
            classInit();
            return invariantCulture;
        }

        public static MyCulture getSystemCulture() {
            classInit();
            return systemCulture;
        }

        public static bool isHans(string regionCode) {
            return (regionCode.Equals("Hans") ||
                    regionCode.Equals("CN") ||
                    regionCode.Equals("SG") ||
                    regionCode.Equals("CHS"));
        }

        public static bool isHant(string regionCode) {
            return (regionCode.Equals("Hant") ||
                    regionCode.Equals("TW") ||
                    regionCode.Equals("HK") ||
                    regionCode.Equals("MO") ||
                    regionCode.Equals("CHT"));
        }

        public static bool prefersBritish(string regionCode) {
            return (regionCode.Equals("GB") ||
                    regionCode.Equals("AU") ||
                    regionCode.Equals("CA") ||
                    regionCode.Equals("NZ"));
        }

        internal CultureInfo getCultureInfo() {
            return cultureInfo;
        }

        public void setCulture(string languageCode, string regionCode) {
            // If both codes are unchanged, the method returns early and keeps the existing
            // cultureInfo. Otherwise it repeats the constructor's fill-in and fallback steps.
            if (this.languageCode == languageCode && this.regionCode == regionCode) {
                return;
            }
            this.languageCode = languageCode;
            this.regionCode   = regionCode;

            string lang = (languageCode.Length == 0 && systemCulture != null) ? systemCulture.languageCode : languageCode;
            string reg  = (regionCode.Length   == 0 && systemCulture != null) ? systemCulture.regionCode   : regionCode;

            try {
                cultureInfo = CultureInfo.GetCultureInfo(lang + "-" + reg);
            } catch {
                try {
                    cultureInfo = CultureInfo.GetCultureInfo(lang);
                } catch {
                    cultureInfo = CultureInfo.CurrentCulture;
                }
            }
        }

        public string getLanguageCode() {
            // An empty stored code reports the system culture's code instead.
            return languageCode.Length == 0 ? systemCulture.languageCode : languageCode;
        }

        public string getRegionCode() {
            return regionCode.Length == 0 ? systemCulture.regionCode : regionCode;
        }
    }

}
