/*
 * Loads a tagged data file of translations into a three-level tree: entries keyed by their English
 * text, then languages, then regions with their translated text. setLanguage picks the target
 * language and region, sets fallback flags and number-formatting rules, and must run before
 * translate returns anything but its input. translate finds the entry, then the language (falling
 * back to English as US), then the region (exact match, then GB/MX/CN/TW preferences, then the
 * first region). The numeric helpers format through theCulture, which setLanguage also updates,
 * and setDataFile replaces all loaded entries.
 */
using System;
using Rendering.FileIO;
using Rendering.Platform;

namespace Tools.Common
{
	internal class CmnLocalize
	{
            /// <summary>
            /// Culture passed to the MyString formatting helpers; setLanguage updates it.
            /// </summary>
            public MyCulture theCulture;

            public string targetLanguage;       // 2-letter lowercase ISO 639-1 code
            public string targetRegion;         // 2-letter uppercase ISO 3166-1 code, rarely 4-letters
            public string regionUsed;           // weak default may be filled in if targetRegion is empty
            public string thousandsSeparator;
            public string decimalSeparator;
            public bool rightToLeft;
            public bool percentOnLeft;
            public bool percentAddsSpace;
            public bool fullWidthChars;
            public bool targetIsEN_US;
            public bool nonLatin;
            /// <summary>
            /// Starts true and becomes false once loadFile runs, even for an empty file.
            /// </summary>
            public bool noDataSetYet;

            /// <summary>
            /// The two characters backslash and n, the escaped newline used inside data-file text.
            /// </summary>
            private const string kEmbedNL = "\\n";

            /// <summary>
            /// Tag ids compared against FileReader.readTag: kTagStartEntry opens a text entry and
            /// kTagStartLanguage opens a language inside one.
            /// </summary>
            private static int kTagStartEntry = FileReader.tagToInt("e");
            private static int kTagStartLanguage = FileReader.tagToInt("l");

        /// <summary>
        /// One regional translation within a language; region is the raw tag string read from the
        /// file.
        /// </summary>
        private class localRegion
        {
                public string region;
                public string translation;

                public localRegion()
                {
                    region = null;
                    translation = null;
                }

                public void dispose()
                {
                    region = null;
                    translation = null;
                }

                /// <summary>
                /// CRLF becomes LF. In normal mode, doubled single quotes become a double quote, a
                /// leading newline is dropped, and real newlines become spaces unless joined to an
                /// escaped one, which then becomes a real break. Example: "a\nb\\n\nc" becomes "a
                /// b\nc". Literal mode only drops the leading newline and converts the quotes.
                /// </summary>
                public void doFormatting(bool literalText)
                {
                    if (translation.Contains("\r\n")) {
                        translation = translation.Replace("\r\n", "\n");
                    }
                    if (!literalText) {
                        if (translation.Contains("''")) {
                            translation = translation.Replace("''", "\"");
                        }

                        if (translation.Contains("\n") || translation.Contains(kEmbedNL)) {
                            if (translation.StartsWith("\n")) {
                                translation = translation.Substring("\n".Length);
                            }
                            // Collapses a real newline next to an escaped one into just the
                            // escaped form, so the break is kept once and not also turned into a
                            // space.
                            translation = translation.Replace("\n\\n", kEmbedNL);
                            translation = translation.Replace("\\n\n", kEmbedNL);
                            translation = translation.Replace("\n", " ");
                            translation = translation.Replace(kEmbedNL, "\n");
                        }
                    } else {
                        if (translation.StartsWith("\n")) {
                            translation = translation.Substring("\n".Length);
                        }
                        translation = translation.Replace("''", "\"");
                    }
                }
        };

        /// <summary>
        /// All regional translations for one language code of an entry.
        /// </summary>
        private class localLanguage
		{
                public string language;                 // 2-letter lowercase ISO 639-1 code
                public localRegion[] regions;
                public int numEntries;
                private int arraySize;

                public localLanguage()
                {
                    language = null;
                    numEntries = 0;
                    arraySize = 1;
                    regions = new localRegion[arraySize];
                    for (int a = 0; a < arraySize; a++) {
                        regions[a] = null;
                    }
                }

                public void dispose()
                {
                    language = null;
                    if (regions != null) {
                        for (int a = 0; a < numEntries; a++) {
                            if (regions[a] != null) {
                                regions[a].dispose();
                                regions[a] = null;
                            }
                        }
                        regions = null;
                    }
                    numEntries = 0;
                    arraySize = 0;
                }

                /// <summary>
                /// numEntries is incremented before the capacity check, so growth happens when the
                /// new index equals arraySize; this array grows one slot at a time.
                /// </summary>
                public localRegion addRegion()
                {
                    int entryIndex = numEntries++;
                    if (entryIndex == arraySize) {
                        int a;
                        int newSize = arraySize + 1;
                        localRegion[] newArray = new localRegion[newSize];
                        for (a = 0; a < arraySize; a++) {
                            newArray[a] = regions[a];
                            regions[a] = null;
                        }
                        for (a = arraySize; a < newSize; a++) {
                            newArray[a] = null;
                        }
                        regions = newArray;
                        arraySize = newSize;
                    }

                    regions[entryIndex] = new localRegion();
                    return regions[entryIndex];
                }

                public void doFormatting(bool literalText)
                {
                    for (int a = 0; a < numEntries; a++) {
                        regions[a].doFormatting(literalText);
                    }
                }
        };

		/// <summary>
		/// One translatable string: originalText is the lookup key and languages holds its
		/// translations.
		/// </summary>
		private class localText
		{
                public string originalText;                 // English original text is key for lookup
                public localLanguage[] languages;
                public int numEntries;
                private int arraySize;
                /// <summary>
                /// Index of the language added with "en"; if several are added, the last one wins,
                /// and it stays -1 when none is.
                /// </summary>
                public int englishIndex;

                public localText()
                {
                    originalText = null;
                    numEntries = 0;
                    arraySize = 6;
                    languages = new localLanguage[arraySize];
                    for (int a = 0; a < arraySize; a++) {
                        languages[a] = null;
                    }
                    englishIndex = -1;
                }

                public void dispose()
                {
                    originalText = null;
                    if (languages != null) {
                        for (int a = 0; a < numEntries; a++) {
                            if (languages[a] != null) {
                                languages[a].dispose();
                                languages[a] = null;
                            }
                        }
                        languages = null;
                    }
                    numEntries = 0;
                    arraySize = 0;
                    englishIndex = -1;
                }

                /// <summary>
                /// Starts with 6 slots and grows by 4 when the new index reaches capacity.
                /// </summary>
                public localLanguage addLanguage(bool isEnglish)
                {
                    int entryIndex = numEntries++;
                    if (entryIndex == arraySize) {
                        int a;
                        int newSize = arraySize + 4;
                        localLanguage[] newArray = new localLanguage[newSize];
                        for (a = 0; a < arraySize; a++) {
                            newArray[a] = languages[a];
                            languages[a] = null;
                        }
                        for (a = arraySize; a < newSize; a++) {
                            newArray[a] = null;
                        }
                        languages = newArray;
                        arraySize = newSize;
                    }
                    if (isEnglish) {
                        englishIndex = entryIndex;
                    }

                    languages[entryIndex] = new localLanguage();
                    return languages[entryIndex];
                }

                public void doFormatting()
                {
                    if (originalText == null) {
                        return;
                    }
                    // An entry whose key is exactly "TEXT" is formatted in literal mode.
                    bool literalText = originalText.Equals("TEXT");
                    for (int a = 0; a < numEntries; a++) {
                        languages[a].doFormatting(literalText);
                    }
                }
        };

		/// <summary>
		/// Entries are searched linearly by translate; capacity starts at 32 and grows by 32.
		/// </summary>
		private localText[] textEntries;
		private int numEntries;
		private int arraySize;

            /// <summary>
            /// Fallback choices computed by setLanguage and used by translate when no exact region
            /// exists.
            /// </summary>
            bool use_en_GB;
            bool use_es_MX;
            bool use_zh_Hans;
            bool use_zh_Hant;

		public CmnLocalize(MyString theFile)
		{
                // targetLanguage starts empty, so translate passes text through unchanged until
                // setLanguage is called.
                theCulture = new MyCulture("", "");
                targetLanguage = "";
                targetRegion = "";
                regionUsed = MyCulture.getSystemCulture().getRegionCode();
                thousandsSeparator = "";
                decimalSeparator = ".";
                rightToLeft = false;
                percentOnLeft = false;
                percentAddsSpace = false;
                fullWidthChars = false;
                targetIsEN_US = false;
                nonLatin = false;
                noDataSetYet = true;

                use_en_GB = false;
                use_es_MX = false;
                use_zh_Hans = false;
                use_zh_Hant = false;

			numEntries = 0;
			arraySize = 32;
			textEntries = new localText[arraySize];
			for (int a = 0; a < arraySize; a++) {
				textEntries[a] = null;
			}

                if (theFile != null) {
                    loadFile(theFile);
                }
		}

		/// <summary>
		/// Also works after setDataFile leaves arraySize at 0: index 0 equals 0, so the first call
		/// allocates 32 slots.
		/// </summary>
		private localText addTextEntry()
		{
			int entryIndex = numEntries++;
			if (entryIndex == arraySize) {
				int a;
				int newSize = arraySize + 32;
				localText[] newArray = new localText[newSize];
				for (a = 0; a < arraySize; a++) {
					newArray[a] = textEntries[a];
					textEntries[a] = null;
				}
				for (a = arraySize; a < newSize; a++) {
					newArray[a] = null;
				}
				textEntries = newArray;
				arraySize = newSize;
			}

			textEntries[entryIndex] = new localText();
			return textEntries[entryIndex];
		}

		/// <summary>
		/// Takes ownership of dataFile and disposes it, on the empty-file path as well. Only entry
		/// tags with data are kept, and every other top-level tag is skipped with its scope.
		/// </summary>
		private void loadFile(MyString dataFile)
		{
			noDataSetYet = false;
			if (dataFile.getLength(false) <= 0) {
				dataFile.dispose();
				dataFile = null;
				return;
			}

			FileReader theData = new FileReader(dataFile);
			while (theData.readNextTag()) {
				if (theData.readTag == kTagStartEntry && theData.readDataLength != 0) {
					localText theEntry = addTextEntry();
					// Escaped newlines in the key become real ones, so callers pass keys with real
					// newline characters.
					theEntry.originalText = theData.readData.Replace(kEmbedNL, "\n");
					// Each inner loop ends at the end tag of its scope, or when the reader runs
					// out of tags.
					while (theData.readNextTag() && theData.readTag != FileReader.kIntEndTag) {
						if (theData.readTag == kTagStartLanguage && theData.readDataLength != 0) {
							bool isEnglish = theData.readData.Equals("en");
							localLanguage theLanguage = theEntry.addLanguage(isEnglish);
							theLanguage.language = theData.readData;
							while (theData.readNextTag() && theData.readTag != FileReader.kIntEndTag) {
								// Inside a language, any named tag with data is taken as a region
								// code whose data is the translation.
								if (theData.readTagString.Length != 0 && theData.readDataLength != 0) {
									localRegion theRegion = theLanguage.addRegion();
									theRegion.region = theData.readTagString;
									theRegion.translation = theData.readData;
								}
							}
						} else {
							theData.skipScopeOfTag();
						}
					}
					// Formatting runs once per entry right after it is read, so stored
					// translations are already converted.
					theEntry.doFormatting();
				} else {
					theData.skipScopeOfTag();
				}
			}
			theData.dispose();
			theData = null;

			dataFile.dispose();
			dataFile = null;
		}

		public void dispose()
		{
			if (textEntries != null) {
				for (int a = 0; a < numEntries; a++) {
					if (textEntries[a] != null) {
						textEntries[a].dispose();
						textEntries[a] = null;
					}
				}
				textEntries = null;
			}
			numEntries = 0;
			arraySize = 0;

			targetLanguage = null;
			targetRegion = null;
			regionUsed = null;
			thousandsSeparator = null;
			decimalSeparator = null;
		}

		/// <summary>
		/// Disposes the old entries and loads the new file; passing null leaves the table empty, so
		/// translate returns its input.
		/// </summary>
		public void setDataFile(MyString theFile)
		{
			for (int a = 0; a < numEntries; a++) {
				if (textEntries[a] != null) {
					textEntries[a].dispose();
					textEntries[a] = null;
				}
			}
			textEntries = new localText[0];
			numEntries = 0;
			arraySize = 0;

			if (theFile != null) {
				loadFile(theFile);
			}
		}

		/// <summary>
		/// regionCode may be empty, and then the system region is used for every later choice. The
		/// separators read from the culture are replaced in every branch of the table below, and a
		/// language not listed there gets no thousands separator and "." as decimal.
		/// </summary>
		public void setLanguage(string languageCode, string regionCode)
		{
                    theCulture.setCulture(languageCode, regionCode);
                    thousandsSeparator = theCulture.getCultureInfo().NumberFormat.NumberGroupSeparator;
                    decimalSeparator = theCulture.getCultureInfo().NumberFormat.NumberDecimalSeparator;

			targetLanguage = languageCode;
			targetRegion = regionCode;
                    if (targetRegion.Length != 0) {
                        regionUsed = targetRegion;
                    } else {
                        regionUsed = MyCulture.getSystemCulture().getRegionCode();
                    }
            
            use_en_GB = false;
            use_es_MX = false;
            use_zh_Hans = false;
            use_zh_Hant = false;
            if (targetLanguage.Equals("en")) {
                // English in AU, CA or NZ prefers a GB translation when no exact region exists.
                if (regionUsed.Equals("AU") || regionUsed.Equals("CA") || regionUsed.Equals("NZ")) {
                    use_en_GB = true;
                }
            } else if (targetLanguage.Equals("es")) {
                // Spanish in any region other than ES prefers an MX translation.
                if (!regionUsed.Equals("ES")) {
                    use_es_MX = true;
                }
            } else if (targetLanguage.Equals("zh")) {
                // Chinese accepts script codes, country codes and CHS/CHT forms; a region matching
                // neither list sets no flag.
                if (regionUsed.Equals("Hans") || regionUsed.Equals("CN") || regionUsed.Equals("SG") || regionUsed.Equals("CHS")) {
                    use_zh_Hans = true;
                } else if (regionUsed.Equals("Hant") || regionUsed.Equals("TW") || regionUsed.Equals("HK") || regionUsed.Equals("MO") || regionUsed.Equals("CHT")) {
                    use_zh_Hant = true;
                }
            }
            
            if (targetLanguage.Length == 0
                    || targetLanguage.Equals("de")
                    || targetLanguage.Equals("es")
                    || targetLanguage.Equals("en")
                    || targetLanguage.Equals("fr")
                    || targetLanguage.Equals("it")
                    || targetLanguage.Equals("pt")
                    || targetLanguage.Equals("fi")
                    || targetLanguage.Equals("id")
                    || targetLanguage.Equals("ga")
                    || targetLanguage.Equals("nl")
                    || targetLanguage.Equals("tr")
                    || targetLanguage.Equals("sv")
                    || targetLanguage.Equals("tl")
                    || targetLanguage.Equals("fil"))
            {
                nonLatin = false;
            } else {
                nonLatin = true;
            }
            
            if (targetLanguage.Equals("en")
                    || targetLanguage.Equals("ar")
                    || targetLanguage.Equals("ja")
                    || targetLanguage.Equals("ko")
                    || targetLanguage.Equals("zh"))
            {
                thousandsSeparator = ",";
                decimalSeparator = ".";
            } else if (targetLanguage.Equals("de")
                    || targetLanguage.Equals("it")
                    || targetLanguage.Equals("pt")
                    || targetLanguage.Equals("nl")
                    || targetLanguage.Equals("vi"))
            {
                thousandsSeparator = ".";
                decimalSeparator = ",";
            } else if (targetLanguage.Equals("fr")
                    || targetLanguage.Equals("cs")
                    || targetLanguage.Equals("pl")
                    || targetLanguage.Equals("ru")) 
            {
                thousandsSeparator = "\u00a0";
                decimalSeparator = ",";
            } else if (targetLanguage.Equals("es")) {
                // Spanish separators depend on the region; a region in neither list falls to the
                // final else, which uses the same "." and "," as the first list.
                if (regionUsed.Equals("AR") || regionUsed.Equals("BR") || regionUsed.Equals("CO") || regionUsed.Equals("BZ")
                        || regionUsed.Equals("BO") || regionUsed.Equals("CL") || regionUsed.Equals("CR") || regionUsed.Equals("CU")
                        || regionUsed.Equals("EC") || regionUsed.Equals("ES") || regionUsed.Equals("GQ") || regionUsed.Equals("PH")
                        || regionUsed.Equals("PY") || regionUsed.Equals("UY") || regionUsed.Equals("VE"))
                {
                    thousandsSeparator = ".";
                    decimalSeparator = ",";
                } else if (regionUsed.Equals("DO") || regionUsed.Equals("GT") || regionUsed.Equals("HN") || regionUsed.Equals("MX")
                        || regionUsed.Equals("NI") || regionUsed.Equals("PA") || regionUsed.Equals("PE") || regionUsed.Equals("PR")
                        || regionUsed.Equals("SV") || regionUsed.Equals("US"))
                {
                    thousandsSeparator = ",";
                    decimalSeparator = ".";
                } else {
                    thousandsSeparator = ".";
                    decimalSeparator = ",";
                }
            } else {
                thousandsSeparator = "";
                decimalSeparator = ".";
            }
            
            rightToLeft = (languageCode.Equals("ar") || languageCode.Equals("fa") || languageCode.Equals("he") || languageCode.Equals("ur"));
            percentOnLeft = (languageCode.Equals("ar") || languageCode.Equals("fa") || languageCode.Equals("tr") || languageCode.Equals("ur"));
            // The percent-sign placement flags are read by stringFromPercent.
            percentAddsSpace = (languageCode.Equals("cs") || languageCode.Equals("fi") || languageCode.Equals("fr") || languageCode.Equals("sk"));
            fullWidthChars = (languageCode.Equals("ja") || languageCode.Equals("zh"));
            
            // True only for language en with region US, including an empty regionCode on a system
            // whose region is US.
            targetIsEN_US = true;
            if (!targetLanguage.Equals("en")) {
                targetIsEN_US = false;
            }
            if (!regionUsed.Equals("US")) {
                targetIsEN_US = false;
            }
		}

		/// <summary>
		/// The lookup is an exact, case-sensitive match on the key, and any miss at a level returns
		/// the input unchanged. Example: target fr with no French entry falls back to the English
		/// entry as region US. If that entry has a US region, its translation is returned; if not,
		/// the input is returned, since the key is itself US English.
		/// </summary>
		public string translate(string theText)
		{
                    if (targetLanguage.Length == 0) {
                        return theText;
                    }

                    int textEnum;
                    int languageEnum, regionEnum;
                    for (textEnum = 0; textEnum < numEntries; textEnum++) {
                        if (theText.Equals(textEntries[textEnum].originalText)) {
                            break;
                        }
                    }
                    if (textEnum >= numEntries) {
                        return theText;
                    }
                    localText outputText = textEntries[textEnum];

                    string targetRegionNow = regionUsed;
                    bool targetIsUS = targetIsEN_US;

                    for (languageEnum = 0; languageEnum < outputText.numEntries; languageEnum++) {
                        if (targetLanguage.Equals(outputText.languages[languageEnum].language)) {
                            break;
                        }
                    }
                    if (languageEnum >= outputText.numEntries) {
                        if (outputText.englishIndex < 0) {
                            return theText;
                        }
                        languageEnum = outputText.englishIndex;
                        targetRegionNow = "US";
                        targetIsUS = true;
                    }

                    localLanguage languageEntry = outputText.languages[languageEnum];
                    if (languageEntry.numEntries == 0) {
                        return theText;
                    }

                    int GB_Enum = -1;
                    int MX_Enum = -1;
                    int ZH_Hans_Enum = -1;
                    int ZH_Hant_Enum = -1;

                    for (regionEnum = 0; regionEnum < languageEntry.numEntries; regionEnum++) {
                        // The GB/MX/CN/TW indices are only recorded for regions examined before an
                        // exact match; they are used only when the loop finds no match and scans
                        // every region.
                        if (targetRegionNow.Equals(languageEntry.regions[regionEnum].region)) {
                            break;
                        }
                        if (languageEntry.regions[regionEnum].region.Equals("GB")) {
                            GB_Enum = regionEnum;
                        } else if (languageEntry.regions[regionEnum].region.Equals("MX")) {
                            MX_Enum = regionEnum;
                        } else if (languageEntry.regions[regionEnum].region.Equals("CN")) {
                            ZH_Hans_Enum = regionEnum;
                        } else if (languageEntry.regions[regionEnum].region.Equals("TW")) {
                            ZH_Hant_Enum = regionEnum;
                        }
                    }
                    if (regionEnum >= languageEntry.numEntries) {
                        if (targetIsUS) {
                            return theText;
                        }

                        // When no preference applies, the first region stored for the language is
                        // used. English is the exception: without use_en_GB, the key text is
                        // returned instead.
                        regionEnum = 0;
                        if (GB_Enum >= 0 && languageEntry.language.Equals("en")) {
                            if (!use_en_GB) {
                                return theText;
                            }
                            regionEnum = GB_Enum;
                        } else if (MX_Enum >= 0 && languageEntry.language.Equals("es")) {
                            if (use_es_MX) {
                                regionEnum = MX_Enum;
                            }
                        } else if (languageEntry.language.Equals("zh")) {
                            if (use_zh_Hans && ZH_Hans_Enum >= 0) {
                                regionEnum = ZH_Hans_Enum;
                            } else if (use_zh_Hant && ZH_Hant_Enum >= 0) {
                                regionEnum = ZH_Hant_Enum;
                            }
                        }
                    }

                    return languageEntry.regions[regionEnum].translation;
		}

		/// <summary>
		/// Japanese and Chinese get a full-width colon and never a space, whatever addSpace says.
		/// </summary>
		public string translateWithColon(string theText, bool addSpace)
		{
                    string result = translate(theText);
                    if (fullWidthChars) {
                        return result + "：";
                    } else if (addSpace) {
                        return result + ": ";
                    }
                    return result + ":";
		}

		/// <summary>
		/// A translation ending in a full-width colon gets no trailing space, since that colon
		/// already includes the spacing.
		/// </summary>
		public string translateWithSpace(string theText)
		{
                    string result = translate(theText);
                    if (result.Length != 0 && result[result.Length - 1] == '：') {
                        return result;
                    }
                    return result + " ";
		}

		public string stringFromInt(int value, bool formatted)
		{
                    return MyString.stringFromInt32(value, theCulture, formatted);
		}

		public string stringFromUInt(UInt32 value, bool formatted)
		{
                    return MyString.stringFromUInt32(value, theCulture, formatted);
		}

		public string stringFromDouble(double value, int minDecimalPlaces, int maxDecimalPlaces, bool formatted)
		{
                    return MyString.stringFromDouble(value, minDecimalPlaces, maxDecimalPlaces, theCulture, formatted);
		}

		/// <summary>
		/// The sign goes before the number for ar, fa, tr and ur, separated by a narrow no-break
		/// space for cs, fi, fr and sk. For fr, 50 becomes the formatted number, U+202F and then %.
		/// </summary>
		public string stringFromPercent(double percent, int minDecimalPlaces, int maxDecimalPlaces, bool formatted = false)
		{
                    string result = MyString.stringFromDouble(percent, minDecimalPlaces, maxDecimalPlaces, theCulture, formatted);

                    if (percentOnLeft) {
                        if (percentAddsSpace) {
                            return "%\u202f" + result;
                        }
                        return "%" + result;
                    } else {
                        if (percentAddsSpace) {
                            return result + "\u202f%";
                        }
                        return result + "%";
                    }
		}

		/// <summary>
		/// Appends a degree sign after the culture-formatted number, with no space.
		/// </summary>
		public string stringFromAngle(double angle, int minDecimalPlaces, int maxDecimalPlaces, bool formatted)
		{
                    return MyString.stringFromDouble(angle, minDecimalPlaces, maxDecimalPlaces, theCulture, formatted) + "°";
		}

		public string stringFromCurrency(double value)
		{
                    return MyString.stringFromCurrency(value, theCulture);
		}
	};
}
