/*
 * Holds a fixed table of countries, each with a two-letter code, a flag width and height, and a
 * display name, and answers lookups by row index. getNumCountries must run before
 * getIndexFromCode, getCountryCode or getCountryName give real results, because it is the call
 * that fills the counts they check; until then those methods return -1 or an empty string. The
 * first call also builds orderByName, the row indices sorted by display name. getFlagX and
 * getFlagY parse the stored width and height on each call and turn them into a flag size under the
 * chosen flagScales rule.
 */
using System;

namespace Tools.Common {
    public static class CmnCountries
    {
        /// <summary>
        /// Chooses how getFlagX and getFlagY scale a flag's width and height: the longer side
        /// becomes 1, the shorter side becomes 1, the width becomes 1, the height becomes 1, or the
        /// width is capped at 1.5 with the height fixed at 1.
        /// </summary>
        public enum flagScales {
            maxIsOne = 0,
            minIsOne = 1,
            xIsOne = 2,
            yIsOne = 3,
            fitIn3x2 = 4
        }

        /// <summary>
        /// Offsets of the four fields inside one row of kCountries, with code, width, height and
        /// name stored as consecutive strings.
        /// </summary>
        private const int kIndexCode = 0;
        private const int kIndexFlagX = 1;
        private const int kIndexFlagY = 2;
        private const int kIndexFullName = 3;
        /// <summary>
        /// Used as the row stride: row n starts at position n * kIndexNum, so the name of row 2 is
        /// at 2 * 4 + 3 = 11.
        /// </summary>
        private const int kIndexNum = 4;
        /// <summary>
        /// Row indices ordered by display name; it stays null until the first getNumCountries call,
        /// and that null is the flag that makes getNumCountries set up the counts and sort.
        /// </summary>
        public static int[] orderByName = null;

        // namen van de landen volgen de ISO afkortinhgen UN/LOCODE, voor enkele landen is rekening gehouden
        // met de EN code.
        //
        //http://www.iso.org/iso/home/standards/country_codes.htm
        //http://unstats.un.org/unsd/methods/m49/m49alpha.htm
        //http://www.ecb.int/stats/money/reference/pdf/country_codes.pdf
        //https://www.easymarkets.com/int/charts/chart-currency-pairs/
        //https://en.wikipedia.org/wiki/Overseas_France
        //http://www.plenglish.com/index.php?option=com_content&task=view&id=113&Itemid=30
        //https://en.wikipedia.org/wiki/ISO_4217
        //https://www.iban.com/country-codes
        private static string[] kCountries = new string[]{
            "AD", "1000","700", "Andorra",
            "AE", "1200","600", "United Arab Emirates",
            "AF", "900", "600", "Afghanistan",
            "AG", "690", "460", "Antigua and Barbuda",
            "AI", "1200","600", "Anguilla",
            "AL", "980", "700", "Albania",
            "AM", "1200","600", "Armenia",
            "AO", "900", "600", "Angola",
            "AQ", "400", "267", "Antarctica",
            "AR", "800", "500", "Argentina",
            "AS", "1000","500", "American Samoa",
            "AT", "900", "600", "Austria",
            "AU", "1280","640", "Australia",
            "AW", "900", "600", "Aruba",
            "AX", "520", "340", "Åland Islands",
            "AZ", "1200","600", "Azerbaijan",
            "BA", "800", "400", "Bosnia & Herzegovina",
            "BB", "1500","1000","Barbados",
            "BD", "1000","600", "Bangladesh",
            "BE", "450", "300", "Belgium",
            "BF", "900", "600", "Burkina Faso",
            "BG", "1000","600", "Bulgaria",
            "BH", "1500","900", "Bahrain",
            "BI", "1000", "600","Burundi",
            "BJ", "900", "600", "Benin",
            "BL", "450", "300", "Saint Barthélemy",
            "BM", "1000","500", "Bermuda",
            "BN", "1440","720", "Brunei",
            "BO", "1100","750", "Bolivia",
            "BQ", "900", "600", "Caribbean Netherlands",
            "BR", "720", "504", "Brazil",
            "BS", "600", "300", "Bahamas",
            "BT", "900", "600", "Bhutan",
            "BV", "1100","800", "Bouvet Island",
            "BW", "1200","800", "Botswana",
            "BY", "900", "450", "Belarus",
            "BZ", "1000","600", "Belize",


            "CA", "1200","600", "Canada",
            "CC", "600", "300", "Cocos Islands",
            "CD", "800", "600", "DR Congo",
            "CF", "900", "600", "Central African Rep.",
            "CG", "900", "600", "Congo",
            "CH", "512", "512", "Switzerland",
            "CI", "900", "600", "Ivory Coast",
            "CK", "1200","600", "Cook Islands",
            "CL", "1500","1000","Chile",
            "CM", "900", "600", "Cameroon",
            "CN", "900", "600", "China",
            "CO", "900", "600", "Colombia",
            "CR", "1000","600", "Costa Rica",
            "CU", "1200","600", "Cuba",
            "CV", "1020","600", "Cape Verde",
            "CW", "900", "600", "Curaçao",
            "CX", "1000","500", "Christmas Island",
            "CY", "900", "600", "Cyprus",
            "CZ", "900", "600", "Czechia",


            "DE", "1000","600", "Germany",
            "DJ", "900", "600", "Djibouti",
            "DK", "740", "560", "Denmark",
            "DM", "1200","600", "Dominica",
            "DO", "900", "600", "Dominican Republic",

            "DZ", "900", "600", "Algeria",
            "EC", "1440","960", "Ecuador",
            "EE", "990", "630", "Estonia",
            "EG", "900", "600", "Egypt",
            "EH", "600", "300", "Western Sahara",
            "ER", "1000","500", "Eritrea",
            "ES", "750", "500", "Spain",
            "ET", "1200","600", "Ethiopia",
            "FI", "1800","1100","Finland",
            "FJ", "1200","600", "Fiji",
            "FK", "1200","600", "Falkland Islands",
            "FM", "760", "400", "Micronesia",
            "FO", "1100","800", "Faroe Islands",
            "FR", "900", "600", "France",
            "GA", "1000","750", "Gabon",
            "GB", "1200","600", "United Kingdom",
            "GD", "600", "360", "Grenada",
            "GE", "900", "600", "Georgia",
            "GF", "900", "600", "French Guiana",
            "GG", "900", "600", "Guernsey",
            "GH", "900", "600", "Ghana",
            "GI", "1000","500", "Gibraltar",
            "GL", "900", "600", "Greenland",
            "GM", "900", "600", "Gambia",
            "GN", "900", "600", "Guinea",
            "GP", "450", "300", "Guadeloupe",
            "GQ", "1200","800", "Equatorial Guinea",
            "GR", "600", "400", "Greece",
            "GS", "750", "375", "South Georgia",
            "GT", "960", "600", "Guatemala",
            "GU", "820", "440", "Guam",
            "GW", "1200","600", "Guinea-Bissau",
            "GY", "1000","600", "Guyana",

            "HK", "900", "600", "Hong Kong",
            "HM", "1280","640", "Heard & McDonald Isl",
            "HN", "1000","500", "Honduras",
            "HR", "1200","600", "Croatia",
            "HT", "1000","600", "Haiti",
            "HU", "1200","600", "Hungary",

            "ID", "450", "300", "Indonesia",
            "IE", "1200","600", "Ireland",
            "IL", "660", "480", "Israel",
            "IM", "600", "300", "Isle of Man",
            "IN", "1350","900", "India",
            "IO", "600", "300", "Br. Indian Ocean Terr.",
            "IQ", "900", "600", "Iraq",
            "IR", "630", "360", "Iran",
            "IS", "1250","900", "Iceland",
            "IT", "1500","1000","Italy",

            "JE", "1000","600", "Jersey",
            "JM", "1200","600", "Jamaica",
            "JO", "1200","600", "Jordan",
            "JP", "900", "600", "Japan",

            "KE", "900", "600", "Kenya",
            "KG", "1000","600", "Kyrgyzstan",
            "KH", "625", "400", "Cambodia",
            "KI", "600", "300", "Kiribati",
            "KM", "1000","600", "Comoros",
            "KN", "750", "500", "St. Kitts & Nevis",

            "KP", "1600","800", "North Korea",
            "KR", "900", "600", "South Korea",
            "KW", "1200","600", "Kuwait",
            "KY", "1200","600", "Cayman Islands",
            "KZ", "1000","500", "Kazakhstan",



            "LA", "600", "400", "Laos",
            "LB", "900", "600", "Lebanon",
            "LC", "1200","600", "Saint Lucia",
            "LI", "1000","600", "Liechtenstein",
            "LK", "1200","600", "Sri Lanka",
            "LR", "1140","600", "Liberia",
            "LS", "900", "600", "Lesotho",
            "LT", "1000","600", "Lithuania",
            "LU", "1000","600", "Luxembourg",
            "LV", "1200","600", "Latvia",
            "LY", "960", "480", "Libya",

            "MA", "900", "600", "Morocco",
            "MC", "1000","800", "Monaco",
            "MD", "1800","900", "Moldova",
            "ME", "640", "320", "Montenegro",
            "MF", "900", "600", "Saint Martin",
            "MG", "900", "600", "Madagascar",
            "MH", "570", "300", "Marshall Islands",
            "MK", "1200","600", "North Macedonia",
            "ML", "900", "600", "Mali",
            "MM", "1200","800", "Myanmar",
            "MN", "1200","600", "Mongolia",
            "MO", "450", "300", "Macao",
            "MP", "1000","500", "N. Mariana Islands",
            "MQ", "750", "500", "Martinique",
            "MR", "900", "600", "Mauritania",
            "MS", "1200","600", "Montserrat",
            "MT", "900", "600", "Malta",
            "MU", "900", "600", "Mauritius",
            "MV", "720", "480", "Maldives",
            "MW", "900", "600", "Malawi",
            "MX", "980", "560", "Mexico",
            "MY", "1200","600", "Malaysia",
            "MZ", "900", "600", "Mozambique",

            "NA", "900", "600", "Namibia",
            "NC", "900", "450", "New Caledonia",
            "NE", "700", "600", "Niger",
            "NF", "920", "460", "Norfolk Island",
            "NG", "1200","600", "Nigeria",
            "NI", "1000","600", "Nicaragua",
            "NL", "900", "600", "Netherlands",
            "NO", "1100","800", "Norway",
            "NP", "726", "885", "Nepal",
            "NR", "600", "300", "Nauru",
            "NU", "600", "300", "Niue",
            "NZ", "1200","600", "New Zealand",

            "OM", "1200","600", "Oman",

            "PA", "900", "600", "Panama",
            "PE", "900", "600", "Peru",
            "PF", "600", "400", "French Polynesia",
            "PG", "600", "450", "Papua New Guinea",
            "PH", "1200","600", "Philippines",
            "PK", "900", "600", "Pakistan",
            "PL", "1280","800", "Poland",
            "PM", "450", "300", "St. Pierre & Miquelon",
            "PN", "1200","600", "Pitcairn Islands",
            "PR", "900", "600", "Puerto Rico",
            "PS", "1200","600", "Palestine",
            "PT", "600", "400", "Portugal",
            "PW", "800", "500", "Palau",
            "PY", "1200","660", "Paraguay",

            "QA", "1400","550", "Qatar",

            "RE", "900", "600", "Réunion",
            "RO", "600", "400", "Romania",
            "RS", "756", "504", "Serbia",
            "RU", "900", "600", "Russia",
            "RW", "1080","720", "Rwanda",

            "SA", "900", "600", "Saudi Arabia",
            "SB", "800", "400", "Solomon Islands",
            "SC", "900", "450", "Seychelles",
            "SD", "1200","600", "Sudan",
            "SE", "1600","1000","Sweden",
            "SG", "4320","2880","Singapore",
            "SH", "1200","600", "Saint Helena",
            "SI", "1200","600", "Slovenia",
            "SJ", "1100","800", "Svalbard & Jan Mayen",
            "SK", "900", "600", "Slovakia",
            "SL", "900", "600", "Sierra Leone",
            "SM", "800", "600", "San Marino",
            "SN", "900", "600", "Senegal",
            "SO", "900", "600", "Somalia",
            "SR", "900", "600", "Suriname",
            "SS", "1000","500", "South Sudan",
            "ST", "2800","1400","Sao Tome & Principe",
            "SV", "1005","567", "El Salvador",
            "SX", "675", "450", "Sint Maarten",
            "SY", "900", "600", "Syria",
            "SZ", "900", "600", "Eswatini",

            "TC", "1200","600", "Turks & Caicos Isl",
            "TD", "900", "600", "Chad",
            "TF", "600", "400", "Fr. S. Territories",
            "TG", "809", "500", "Togo",
            "TH", "900", "600", "Thailand",
            "TJ", "1200","600", "Tajikistan",
            "TK", "1800","900", "Tokelau",
            "TL", "900", "450", "East Timor",
            "TM", "900", "600", "Turkmenistan",
            "TN", "1200","800", "Tunisia",
            "TO", "960", "480", "Tonga",
            "TR", "1200","800", "Turkey",
            "TT", "800", "480", "Trinidad & Tobago",
            "TV", "1200","600", "Tuvalu",
            "TW", "900", "600", "Taiwan",
            "TZ", "900", "600", "Tanzania",

            "UA", "1200","800", "Ukraine",
            "UG", "900", "600", "Uganda",
            "UM", "1235","650", "US Minor Outlying Isl",
            "US", "1235","650", "United States",
            "UY", "945", "630", "Uruguay",
            "UZ", "1000","500", "Uzbekistan",

            "VA", "500", "500", "Holy See (Vatican City)",
            "VC", "1200","800", "St. Vincent & Grenadines",
            "VE", "900", "600", "Venezuela",
            "VG", "1200","600", "Virgin Islands (British)",
            "VI", "1275","850", "Virgin Islands (U.S.)",
            "VN", "900", "600", "Vietnam",
            "VU", "600", "360", "Vanuatu",

            "WF", "900", "600", "Wallis & Futuna",
            "WS", "2880","1440","Samoa",

            "YE", "900", "600", "Yemen",
            "YT", "900", "600", "Mayotte",

            "ZA", "900", "600", "South Africa",
            "ZM", "2100","1400","Zambia",
            "ZW", "1260","630", "Zimbabwe"
        };

        /// <summary>
        /// Reads the entry at the given flat-array position as an unsigned decimal number, one
        /// digit at a time from the left. For "1280" the value goes 1, 12, 128, 1280, and an empty
        /// string gives 0. There is no sign handling or digit check.
        /// </summary>
        private static int parseToInt(int index)
        {
            int value=0;
            int len=kCountries[index].Length;

            for (int i = 0; i < len; i++)
            {
                value *= 10;
                // Subtracting '0' turns a digit character into its value, e.g. '8' gives 8.
                value += kCountries[index][i]-'0';
            }
            return value;
        }

        /// <summary>
        /// Number of rows, and arrayLength is the number of strings; both stay 0 until
        /// getNumCountries runs, so the range checks in getCountryCode and getCountryName and the
        /// scan in getIndexFromCode all fail until then.
        /// </summary>
        private static int numCountries=0;
        private static int arrayLength=0;

        /// <summary>
        /// Returns the number of country rows. The first call, while orderByName is null, derives
        /// both counts from the table length (the table has 4 strings per row) and sorts
        /// orderByName. Later calls only return the stored count. The sort compares every pair
        /// once, so it costs about n²/2 string comparisons.
        /// </summary>
        public static int getNumCountries()
        {
            if (orderByName == null)
            {
                arrayLength = kCountries.Length;
                numCountries = arrayLength / kIndexNum;
                orderByName = new int[numCountries];

                for (int n=0;n<numCountries;n++) {
                    orderByName[n] = n;
                }
                // Exchange sort: for each position i, every later candidate is compared with the
                // current one, and whenever the current name sorts after it they swap places. When
                // the inner loop ends, position i holds the smallest remaining name.
                for (int i = 0; i < numCountries; i++)
                {
                    int j= orderByName[i];
                    string sj=kCountries[j*kIndexNum+kIndexFullName];
                    for (int k = i + 1; k < numCountries; k++)
                    {
                        int l= orderByName[k];
                        // The candidate name has Å replaced with A before the comparison, so Åland
                        // Islands is compared as Aland Islands.
                        string sl = kCountries[l * kIndexNum + kIndexFullName].Replace('Å', 'A');
                        
                        // String.Compare with two arguments uses the current culture, so the order
                        // can differ between cultures. After a swap, j and sj follow the new
                        // occupant of position i so that later comparisons test against it.
                        if (String.Compare(sj,sl)>0)
                        {
                            orderByName[k] = j;
                            orderByName[i] = l;

                            // Keeping j and sj on the new occupant of position i is needed;
                            // without it the next comparison would still use the name that was
                            // just moved out to position k.
                            j = l;
                            sj = sl;
                        }
                    }
                }
            }
            return numCountries;
        }

        /// <summary>
        /// Returns the row index for a code, or -1 when no row matches. The scan checks every
        /// string in the flat array, not only the code slots, and stops at the first exact,
        /// case-sensitive match. A null code throws, because Equals is called on it. Before
        /// getNumCountries has run, arrayLength is 0, so nothing is scanned.
        /// </summary>
        public static int getIndexFromCode(string countryCode)
        {
            int s;

            for (s = 0; s < arrayLength; s++)
            {
                if (countryCode.Equals(kCountries[s]))
                    break;
            }
            // Integer division maps the matching flat position to its row: "BE" sits at position
            // 76, and 76 / 4 gives row 19.
            if (s < arrayLength)
            {
                s /= kIndexNum;
                return s;
            }
            // Values that are not in the table fall back here. "Hans" and "Hant" are the script
            // subtags for Simplified and Traditional Chinese, and they resolve to the rows for CN
            // and TW by a recursive lookup of those codes. Any other value gives -1.
            if (countryCode.Equals("Hans") || countryCode.Equals("CHS")) {
                return CmnCountries.getIndexFromCode("CN");
            }
            if (countryCode.Equals("Hant") || countryCode.Equals("CHT")){
                return CmnCountries.getIndexFromCode("TW");
            }
            return -1;
        }

        /// <summary>
        /// Returns the two-letter code of a row. It returns an empty string for a negative or
        /// too-large index, and also for every index until getNumCountries has set numCountries.
        /// </summary>
        public static string getCountryCode(int countryIndex)
        {
            if (countryIndex < 0 || countryIndex >= numCountries)
                return "";
            return CmnCountries.kCountries[countryIndex * CmnCountries.kIndexNum + kIndexCode];
        }

        /// <summary>
        /// Returns the display name of a row, with the same empty-string result as getCountryCode
        /// for an out-of-range index or before getNumCountries has run.
        /// </summary>
        public static string getCountryName(int countryIndex)
        {
            if(countryIndex < 0 || countryIndex >= numCountries)
                return "";
            return CmnCountries.kCountries[countryIndex*CmnCountries.kIndexNum + kIndexFullName];
        }

        /// <summary>
        /// Returns the flag width under the chosen scale, always relative to the height. Unlike the
        /// code and name lookups, it calls getNumCountries itself, so it works without that earlier
        /// call.
        /// </summary>
        public static double getFlagX(int countryIndex, CmnCountries.flagScales flagScale) {
            double flagX, flagY;
            
            // xIsOne is answered before any index check, so even an invalid index gets 1.0.
            if (flagScale==CmnCountries.flagScales.xIsOne)
                return 1.0;
            // An invalid index gets a width of 1, which with getFlagY's result of 1 gives a
            // square.
            if (countryIndex < 0 || countryIndex >= CmnCountries.getNumCountries())
                return 1;
            flagX = CmnCountries.parseToInt(countryIndex * kIndexNum+kIndexFlagX);
            flagY = CmnCountries.parseToInt(countryIndex * kIndexNum + kIndexFlagY);
            // The width-to-height ratio is capped at 1.5 while getFlagY returns 1. United States
            // 1235/650 ≈ 1.9 becomes 1.5, and Switzerland 512/512 stays 1.0.
            if (flagScale == CmnCountries.flagScales.fitIn3x2) {
                double ratio = flagX / flagY;
                if (ratio < 1.5)
                    return ratio;
                else
                    return 1.5;
            }
            // The longer side is 1. For Nepal, 726 wide and 885 high, the width is 726/885 ≈ 0.82.
            if (flagScale == CmnCountries.flagScales.maxIsOne)
            {
                if (flagX >= flagY)
                    return 1.0;
                return ((double)flagX / (double)flagY);
            }
            // The shorter side is 1. For Belgium, 450 by 300, the width is 1.5.
            if (flagScale == CmnCountries.flagScales.minIsOne)
            {
                if (flagX >= flagY)
                    return( (double)flagX / (double)flagY);
                return 1.0;
            }
            // Reached only for yIsOne: the height is 1, so the width is the plain ratio.
            return ((double)flagX/(double)flagY);
        }

        /// <summary>
        /// Returns the flag height under the chosen scale, mirroring getFlagX with width and height
        /// swapped. Together the two calls give one width/height pair, for example (1.5, 1) for
        /// Belgium under minIsOne.
        /// </summary>
        public static double getFlagY(int countryIndex, CmnCountries.flagScales flagScale)
        {
            double flagX, flagY;

            if (flagScale == CmnCountries.flagScales.yIsOne)
                return 1.0;
            // fitIn3x2 always fixes the height at 1 and leaves the capped ratio to getFlagX, even
            // before the index is checked.
            if (flagScale == CmnCountries.flagScales.fitIn3x2)
                return 1.0;
            if (countryIndex < 0 || countryIndex >= CmnCountries.getNumCountries())
                return 1;
            flagX = CmnCountries.parseToInt(countryIndex * kIndexNum + kIndexFlagX);
            flagY = CmnCountries.parseToInt(countryIndex * kIndexNum + kIndexFlagY);
            // The longer side is 1. For Nepal the height is 1, and for Belgium the height is
            // 300/450 ≈ 0.67.
            if (flagScale == CmnCountries.flagScales.maxIsOne)
            {
                if (flagY >= flagX)
                    return 1.0;
                return ((double)flagY / (double)flagX);
            }
            // The shorter side is 1. For Nepal the height is 885/726 ≈ 1.22.
            if (flagScale == CmnCountries.flagScales.minIsOne)
            {
                if (flagY >= flagX)
                    return( (double)flagY / (double)flagX);
                return 1.0;
            }
            // Reached only for xIsOne: the width is 1, so the height is height divided by width.
            return ((double)flagY /(double)flagX);
        }
    }
}
