/*
 * Renders the fixed header at the start of an ICC colour profile, held in a tag's raw bytes, as
 * labelled lines of styled text appended to a MyString. customDescription walks the header field
 * by field at fixed byte offsets, reading multi-byte numbers big-endian, turning each four-byte
 * signature into text through formatString and, for some fields, looking that text up in one of
 * the static tables to show a display name. Each line wraps its label in the caller's style
 * strings, and the heading depends on the tag number. No state changes after the tables are built
 * on first use; the shown code only reads them.
 */
using Rendering.Platform;

namespace Tools.Metadata
{
    public static class MetaICC
    {
        /// <summary>
        /// Makes a four-byte signature printable: each character below a space (codes 0 to 31) is
        /// replaced by a backslash and its decimal code, and all other characters are copied as
        /// they are. For example, a tab followed by "abc" becomes the five characters \9abc, and
        /// four zero bytes become the eight characters \0\0\0\0.
        /// </summary>
        private static string formatString(string theText)
        {
            int theLength = theText.Length;
            // An empty input is returned at once, so the loop only runs on text that has at least
            // one character.
            if (theLength == 0)
                return theText;

            string theResult = "";

            for(int i = 0; i < theLength; i++)
            {
                // Comparing with ' ' catches only the control range below code 32; characters such
                // as code 127 pass through unchanged.
                if (theText[i] < ' ')
                    theResult += "\\" + ((int)theText[i]).ToString();
                else
                    theResult += theText[i].ToString();
            }

            return theResult;
        }

        /// <summary>
        /// Appends the whole header description to dataFile in the fixed order of its fields, one
        /// labelled line each. Every line starts with styleTagLabel and the label and returns to
        /// styleTagNormal before the value, so the caller decides the markup. The method reads
        /// fixed offsets up to byte 99 of theTag.rawData, so the array must hold at least 100
        /// bytes; a shorter array throws partway through and leaves the output partly written.
        /// </summary>
        public static void customDescription(Rendering.Platform.MyExifTag theTag, Rendering.Platform.MyString dataFile,
                int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
        {
            // The blank line first separates this block from whatever the caller has already
            // written to dataFile.
            dataFile.appendNewLine();
            // The tag number only chooses the heading text; every branch then decodes the same
            // header layout from rawData.
            if (theTag.exifTag == 0xC62F)
                dataFile.appendString(styleTagHeading + "As shot ICC profile header" + styleTagNormal);
            else if (theTag.exifTag == 0xC631)
                dataFile.appendString(styleTagHeading + "Current ICC profile header" + styleTagNormal);
            else
                dataFile.appendString(styleTagHeading + "ICC profile header" + styleTagNormal);
            dataFile.appendNewLine();
            dataFile.appendNewLine();
            // The profile size is bytes 0 to 3, read big-endian: bytes 00 00 0C 48 give 3144,
            // printed as " 3144 bytes".
            dataFile.appendString(styleTagLabel + "ICC profile size:" + styleTagNormal);
            int theTemp = (theTag.rawData[0] << 24) | (theTag.rawData[1] << 16) | (theTag.rawData[2] << 8) | (theTag.rawData[3]);
            dataFile.appendString(" " + theTemp.ToString() + " bytes");
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile CMM type:" + styleTagNormal);
            // Bytes 4 to 7 are read as ASCII and escaped by formatString before the lookup, so the
            // table key must match that escaped text exactly, including case and trailing spaces.
            string theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 4, 4));
            // A known signature prints its display name; an unknown one prints "<unknown>". Both
            // cases add MyExifTag.storedValueText of the same signature text after it.
            if (kValuesManuSig.ContainsKey(theRef) == true)
                dataFile.appendString(" " + kValuesManuSig[theRef] + MyExifTag.storedValueText(theRef));
            else
                dataFile.appendString(" <unknown>" + MyExifTag.storedValueText(theRef));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile version:" + styleTagNormal);
            // The version comes from bytes 8 and 9 only. The high byte is the first number, and
            // the high and low nibbles of the second byte are the other two. For example, bytes 04
            // 30 give theTemp 0x0430 and print as "4.3.0".
            theTemp = (theTag.rawData[8] << 8) | (theTag.rawData[9]);
            dataFile.appendString(" " + (theTemp >> 8).ToString() + "." + ((theTemp & 0xF0) >> 4).ToString() + "." + (theTemp & 0x0F).ToString());
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile class:" + styleTagNormal);
            // The profile class is bytes 12 to 15, looked up in kValuesProfileClass in the same
            // way as the CMM type.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 12, 4));
            if (kValuesProfileClass.ContainsKey(theRef) == true)
                dataFile.appendString(" " + kValuesProfileClass[theRef] + MyExifTag.storedValueText(theRef));
            else
                dataFile.appendString(" <unknown>" + MyExifTag.storedValueText(theRef));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Color space data:" + styleTagNormal);
            // The data colour space (bytes 16 to 19) and the connection space (bytes 20 to 23) are
            // printed as escaped signature text with no table lookup.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 16, 4));
            dataFile.appendString(" " + theRef);
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile connection space:" + styleTagNormal);
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 20, 4));
            dataFile.appendString(" " + theRef);
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile date time:" + styleTagNormal);
            // Six 16-bit big-endian numbers from bytes 24 to 35 are joined as year-month-day
            // hour:minute:second. "D4" pads the first to four digits and "D2" pads the others to
            // two, so bytes 00 03 in the month slot print as "03". Values are printed as read,
            // with no range check.
            dataFile.appendString(" " + 
                ((theTag.rawData[24] << 8) | (theTag.rawData[25])).ToString("D4") + "-" +
                ((theTag.rawData[26] << 8) | (theTag.rawData[27])).ToString("D2") + "-" +
                ((theTag.rawData[28] << 8) | (theTag.rawData[29])).ToString("D2") + " " +
                ((theTag.rawData[30] << 8) | (theTag.rawData[31])).ToString("D2") + ":" +
                ((theTag.rawData[32] << 8) | (theTag.rawData[33])).ToString("D2") + ":" +
                ((theTag.rawData[34] << 8) | (theTag.rawData[35])).ToString("D2"));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile file signature:" + styleTagNormal);
            // The file signature at bytes 36 to 39 is shown as raw escaped text; nothing here
            // checks its value.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 36, 4));
            dataFile.appendString(" " + theRef);
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Primary platform:" + styleTagNormal);
            // The primary platform at bytes 40 to 43 uses its own small table,
            // kValuesPrimaryPlatform, rather than the manufacturer table.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 40, 4));
            if (kValuesPrimaryPlatform.ContainsKey(theRef) == true)
                dataFile.appendString(" " + kValuesPrimaryPlatform[theRef] + MyExifTag.storedValueText(theRef));
            else
                dataFile.appendString(" <unknown>" + MyExifTag.storedValueText(theRef));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "CMM flags:" + styleTagNormal);
            // The flags are bytes 44 to 47 read big-endian, but only bits 0 and 1 are decoded. Bit
            // 0 chooses between embedded and not embedded, and bit 1 chooses between not
            // independent and independent; the higher bits are read but not shown.
            theTemp = (theTag.rawData[44] << 24) | (theTag.rawData[45] << 16) | (theTag.rawData[46] << 8) | (theTag.rawData[47]);
            dataFile.appendString(" " + (((theTemp & 0x01) != 0) ? "Embedded" : "Not embedded") + ", " +
                                               (((theTemp & 0x02) != 0) ? "Not independent" : "Independent"));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Device manufacturer:" + styleTagNormal);
            // The device manufacturer (bytes 48 to 51) shares kValuesManuSig with the CMM type and
            // the profile creator.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 48, 4));
            if (kValuesManuSig.ContainsKey(theRef) == true)
                dataFile.appendString(" " + kValuesManuSig[theRef] + MyExifTag.storedValueText(theRef));
            else
                dataFile.appendString(" <unknown>" + MyExifTag.storedValueText(theRef));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Device model:" + styleTagNormal);
            // The device model (bytes 52 to 55) is shown as raw escaped text. Bytes 56 to 59 are
            // skipped, because the next field starts at byte 60.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 52, 4));
            dataFile.appendString(" " + theRef);
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Device attributes:" + styleTagNormal);
            // Only the low four bits of the big-endian value from bytes 60 to 63 are decoded, and
            // each bit picks one of two words. For example, a final byte of 0x05 gives
            // "Transparency, Glossy, Negative, Color".
            theTemp = (theTag.rawData[60] << 24) | (theTag.rawData[61] << 16) | (theTag.rawData[62] << 8) | (theTag.rawData[63]);
            dataFile.appendString(" " + (((theTemp & 0x01) != 0) ? "Transparency" : "Reflective") + ", " +
                                               (((theTemp & 0x02) != 0) ? "Matte" : "Glossy") + ", " +
                                               (((theTemp & 0x04) != 0) ? "Negative" : "Positive") + ", " +
                                               (((theTemp & 0x08) != 0) ? "B&W" : "Color"));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Rendering intent:" + styleTagNormal);
            dataFile.appendString(" ");
            // Only byte 67 is used as the intent value, so bytes 64 to 66 are ignored. Values 0 to
            // 3 index kValuesRenderingIntent; any other value prints as its number followed by "
            // <unknown>", for example "7 <unknown>".
            dataFile.appendString(theTag.rawData[67] < 4 ? kValuesRenderingIntent[theTag.rawData[67]] : theTag.rawData[67].ToString() + " <unknown>");
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Connection space illuminant:" + styleTagNormal);
            // Each of the three illuminant components spans four bytes from byte 68. The first two
            // bytes form an unsigned integer part and the next two form a fraction part.
            var L_int = (theTag.rawData[68] << 8) | (theTag.rawData[69]);
            var L_frac = (theTag.rawData[70] << 8) | (theTag.rawData[71]);
            var a_int = (theTag.rawData[72] << 8) | (theTag.rawData[73]);
            var a_frac = (theTag.rawData[74] << 8) | (theTag.rawData[75]);
            var b_int = (theTag.rawData[76] << 8) | (theTag.rawData[77]);
            var b_frac = (theTag.rawData[78] << 8) | (theTag.rawData[79]);
            // Each component is the integer part plus the fraction divided by 65535.0, rounded to
            // six places. For example, integer 0 and fraction bytes F6 D6 (63190) give 0.964218.
            // ToString uses the current culture, so the decimal separator can vary.
            dataFile.appendString(" " + (System.Math.Round(L_int + L_frac/65535.0, 6)).ToString() 
                                + " " + (System.Math.Round(a_int + a_frac / 65535.0, 6)).ToString() 
                                + " " + (System.Math.Round(b_int + b_frac / 65535.0, 6)).ToString());
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile creator:" + styleTagNormal);
            // The profile creator is bytes 80 to 83, decoded with the same lookup and fallback as
            // the CMM type and device manufacturer.
            theRef = formatString(System.Text.ASCIIEncoding.ASCII.GetString(theTag.rawData, 80, 4));
            if (kValuesManuSig.ContainsKey(theRef) == true)
                dataFile.appendString(" " + kValuesManuSig[theRef] + MyExifTag.storedValueText(theRef));
            else
                dataFile.appendString(" <unknown>" + MyExifTag.storedValueText(theRef));
            dataFile.appendNewLine();
            dataFile.appendString(styleTagLabel + "Profile ID:" + styleTagNormal);
            // The profile ID is printed as "0x" followed by the 16 bytes from 84 to 99, each as
            // two uppercase hex digits after a space, for example " 0x 1A 2B ...". All 16 bytes
            // are printed even when they are zero.
            dataFile.appendString(" 0x");
            for (int i = 0; i < 16; i++)
                dataFile.appendString(" " + theTag.rawData[84 + i].ToString("X2"));
            dataFile.appendNewLine();
        }

        /// <summary>
        /// Maps the escaped four-character signature text to the display name shown for the CMM
        /// type, device manufacturer and profile creator. Lookups are exact and case-sensitive,
        /// which is why the same name can appear under several spellings of the key. Keys must stay
        /// unique: the collection initializer calls Add, so a duplicate would throw when the class
        /// is first used.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> kValuesManuSig = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "<nil>", "<nil>"},
            { "\0\0\0\0", "<nil>"},
            { "    ", "<nil>"},
            { "", "<nil>"},
            { "NONE", "none"},
            { "none", "none"},
            { "4d2p", "Erdt Systems GmbH & Co KG"},
            { "AAMA", "Aamazing Technologies, Inc."},
            { "ACER", "Acer Peripherals"},
            { "ACLT", "Acolyte Color Research"},
            { "ACTI", "Actix Systems, Inc."},
            { "ADAR", "Adara Technology, Inc."},
            { "ADBE", "Adobe Systems Inc."},
            { "ADI ", "ADI Systems, Inc."},
            { "AGFA", "Agfa Graphics N.V."},
            { "ALMD", "Alps Electric USA, Inc."},
            { "ALPS", "Alps Electric USA, Inc."},
            { "ALWN", "Alwan Color Expertise"},
            { "AMTI", "Amiable Technologies, Inc."},
            { "AOC ", "AOC International (U.S.A), Ltd."},
            { "APAG", "Apago"},
            { "APPL", "Apple Computer Inc."},
            { "appl", "Apple Computer Inc."},
            { "AST ", "AST"},
            { "AT&T", "AT&T Computer Systems"},
            { "BAEL", "BARBIERI electronic"},
            { "berg", "bergdesign incorporated"},
            { "bICC", "basICColor GmbH"},
            { "BRCO", "Barco NV"},
            { "BRKP", "Breakpoint Pty Limited"},
            { "BROT", "Brother Industries, LTD"},
            { "BULL", "Bull"},
            { "BUS ", "Bus Computer Systems"},
            { "C-IT", "C-Itoh"},
            { "CAMR", "Intel Corporation"},
            { "CANO", "Canon, Inc. (Canon Development Americas, Inc.)"},
            { "CARR", "Carroll Touch"},
            { "CASI", "Casio Computer Co., Ltd."},
            { "CBUS", "Colorbus PL"},
            { "CEL ", "Crossfield"},
            { "CELx", "Crossfield"},
            { "ceyd", "Integrated Color Solutions, Inc."},
            { "CGS ", "CGS Publishing Technologies International GmbH"},
            { "CHM ", "Rochester Robotics"},
            { "CIGL", "Colour Imaging Group, London"},
            { "CITI", "Citizen"},
            { "CL00", "Candela, Ltd."},
            { "CLIQ", "Color IQ"},
            { "clsp", "MacDermid ColorSpan, Inc."},
            { "CMCO", "Chromaco, Inc."},
            { "CMiX", "CHROMiX"},
            { "COLO", "Colorgraphic Communications Corporation"},
            { "COMP", "COMPAQ Computer Corporation"},
            { "COMp", "Compeq USA/Focus Technology"},
            { "CONR", "Conrac Display Products"},
            { "CORD", "Cordata Technologies, Inc."},
            { "CPQ ", "Compaq Computer Corporation"},
            { "CPRO", "ColorPro"},
            { "CRN ", "Cornerstone"},
            { "CTX ", "CTX International, Inc."},
            { "CVIS", "ColorVision"},
            { "CWC ", "Fujitsu Laboratories, Ltd."},
            { "DARI", "Darius Technology, Ltd."},
            { "DATA", "Dataproducts"},
            { "DCP ", "Dry Creek Photo"},
            { "DCRC", "Digital Contents Resource Center, Chung-Ang University"},
            { "DELL", "Dell Computer Corporation"},
            { "DIC ", "Dainippon Ink and Chemicals"},
            { "DICO", "Diconix"},
            { "DIGI", "Digital"},
            { "DL&C", "Digital Light & Color"},
            { "DPLG", "Doppelganger, LLC"},
            { "DS  ", "Dainippon Screen"},
            { "ds  ", "Dainippon Screen"},
            { "DSOL", "DOOSOL"},
            { "DUPN", "DuPont"},
            { "dupn", "DuPont"},
            { "Eizo", "EIZO NANAO CORPORATION"},
            { "EPSO", "Epson"},
            { "ESKO", "Esko-Graphics"},
            { "ETRI", "Electronics and Telecommunications Research Institute"},
            { "EVER", "Everex Systems, Inc."},
            { "EXAC", "ExactCODE GmbH"},
            { "FALC", "Falco Data Products, Inc."},
            { "FF  ", "Fuji Photo Film Co.,LTD"},
            { "FFEI", "FujiFilm Electronic Imaging, Ltd."},
            { "ffei", "FujiFilm Electronic Imaging, Ltd."},
            { "flux", "FluxData Corporation"},
            { "FNRD", "fnord software"},
            { "FORA", "Fora, Inc."},
            { "FORE", "Forefront Technology Corporation"},
            { "FP  ", "Fujitsu"},
            { "FPA ", "WayTech Development, Inc."},
            { "FUJI", "Fujitsu"},
            { "FX  ", "Fuji Xerox Co., Ltd."},
            { "GCC ", "GCC Technologies, Inc."},
            { "GGSL", "Global Graphics Software Limited"},
            { "GMB ", "Gretagmacbeth"},
            { "GMG ", "GMG GmbH & Co. KG"},
            { "GOLD", "GoldStar Technology, Inc."},
            { "GOOG", "Google"},
            { "GPRT", "Giantprint Pty Ltd"},
            { "GTMB", "Gretagmacbeth"},
            { "GVC ", "WayTech Development, Inc."},
            { "GW2K", "Sony Corporation"},
            { "HCI ", "HCI"},
            { "HDM ", "Heidelberger Druckmaschinen AG"},
            { "HERM", "Hermes"},
            { "HITA", "Hitachi America, Ltd."},
            { "HiTi", "HiTi Digital, Inc."},
            { "HP  ", "Hewlett-Packard"},
            { "HTC ", "Hitachi, Ltd."},
            { "IBM ", "IBM Corporation"},
            { "IDNT", "Scitex Corporation, Ltd."},
            { "Idnt", "Scitex Corporation, Ltd."},
            { "IEC ", "Hewlett-Packard"},
            { "IIYA", "Iiyama North America, Inc."},
            { "IKEG", "Ikegami Electronics, Inc."},
            { "IMAG", "Image Systems Corporation"},
            { "IMI ", "Ingram Micro, Inc."},
            { "Inca", "Inca Digital Printers Ltd."},
            { "INTC", "Intel Corporation"},
            { "INTL", "N/A (INTL)"},
            { "INTR", "Intra Electronics USA, Inc."},
            { "IOCO", "Iocomm International Technology Corporation"},
            { "IPS ", "InfoPrint Solutions Company"},
            { "IRIS", "Scitex Corporation, Ltd."},
            { "Iris", "Scitex Corporation, Ltd."},
            { "iris", "Scitex Corporation, Ltd."},
            { "ISL ", "Ichikawa Soft Laboratory"},
            { "ITNL", "N/A (ITNL)"},
            { "IVM ", "IVM"},
            { "IWAT", "Iwatsu Electric Co., Ltd."},
            { "JPEG", "Joint Photographic Experts Group"},
            { "JSFT", "Jetsoft Development"},
            { "JVC ", "JVC Information Products Co."},
            { "KART", "Scitex Corporation, Ltd."},
            { "Kart", "Scitex Corporation, Ltd."},
            { "kart", "Scitex Corporation, Ltd."},
            { "KFC ", "KFC Computek Components Corporation"},
            { "KLH ", "KLH Computers"},
            { "KMHD", "Konica Minolta Holdings, Inc."},
            { "KNCA", "Konica Corporation"},
            { "KODA", "Kodak"},
            { "KYOC", "Kyocera"},
            { "LCAG", "Leica Camera AG"},
            { "LCCD", "Leeds Colour"},
            { "lcms", "Little CMS"},
            { "LDAK", "Left Dakota"},
            { "LEAD", "Leading Technology, Inc."},
            { "Leaf", "Leaf"},
            { "LEXM", "Lexmark International, Inc."},
            { "LINK", "Link Computer, Inc."},
            { "LINO", "Linotronic"},
            { "Lino", "Linotronic"},
            { "lino", "Linotronic"},
            { "LITE", "Lite-On, Inc."},
            { "MAGC", "Mag Computronic (USA) Inc."},
            { "MAGI", "MAG Innovision, Inc."},
            { "MANN", "Mannesmann"},
            { "MICN", "Micron Technology, Inc."},
            { "MICR", "Microtek"},
            { "MICV", "Microvitec, Inc."},
            { "MINO", "Minolta"},
            { "MITS", "Mitsubishi Electronics America, Inc."},
            { "MITs", "Mitsuba Corporation"},
            { "Mits", "Mitsubishi Electric Corporation Kyoto Works"},
            { "MNLT", "Minolta"},
            { "MODG", "Modgraph, Inc."},
            { "MONI", "Monitronix, Inc."},
            { "MONS", "Monaco Systems Inc."},
            { "MORS", "Morse Technology, Inc."},
            { "MOTI", "Motive Systems"},
            { "MSFT", "Microsoft Corporation"},
            { "MUTO", "MUTOH INDUSTRIES LTD."},
            { "NANA", "NANAO USA Corporation"},
            { "NEC ", "NEC Corporation"},
            { "NEXP", "NexPress Solutions LLC"},
            { "NISS", "Nissei Sangyo America, Ltd."},
            { "NKON", "Nikon Corporation"},
            { "ob4d", "Erdt Systems GmbH & Co KG"},
            { "obic", "Medigraph GmbH"},
            { "OCE ", "Oce Technologies B.V."},
            { "OCEC", "OceColor"},
            { "OKI ", "Oki"},
            { "OKID", "Okidata"},
            { "OKIP", "Okidata"},
            { "OLIV", "Olivetti"},
            { "OLYM", "OLYMPUS OPTICAL CO., LTD"},
            { "ONYX", "Onyx Graphics"},
            { "OPTI", "Optiquest"},
            { "PACK", "Packard Bell"},
            { "PANA", "Matsushita Electric Industrial Co., Ltd."},
            { "PANT", "Pantone, Inc."},
            { "PBN ", "Packard Bell"},
            { "PFU ", "PFU Limited"},
            { "PHIL", "Philips Consumer Electronics Co."},
            { "PNTX", "HOYA Corporation PENTAX Imaging Systems Division"},
            { "POne", "Phase One A/S"},
            { "PREM", "Premier Computer Innovations"},
            { "PRIN", "Princeton Graphic Systems"},
            { "PRIP", "Princeton Publishing Labs"},
            { "QLUX", "Hong Kong"},
            { "QMS ", "QMS, Inc."},
            { "QPCD", "QPcard AB"},
            { "QUAD", "QuadLaser"},
            { "quby", "Qubyx Sarl"},
            { "QUME", "Qume Corporation"},
            { "RADI", "Radius, Inc."},
            { "RDDx", "Integrated Color Solutions, Inc."},
            { "RDG ", "Roland DG Corporation"},
            { "REDM", "REDMS Group, Inc."},
            { "RELI", "Relisys"},
            { "RGMS", "Rolf Gierling Multitools"},
            { "RICO", "Ricoh Corporation"},
            { "RNLD", "Edmund Ronald"},
            { "ROYA", "Royal"},
            { "RPC ", "Ricoh Printing Systems,Ltd."},
            { "RTL ", "Royal Information Electronics Co., Ltd."},
            { "SAMP", "Sampo Corporation of America"},
            { "SAMS", "Samsung, Inc."},
            { "SANT", "Jaime Santana Pomares"},
            { "SCIT", "Scitex Corporation, Ltd."},
            { "Scit", "Scitex Corporation, Ltd."},
            { "scit", "Scitex Corporation, Ltd."},
            { "SCRN", "Dainippon Screen"},
            { "scrn", "Dainippon Screen"},
            { "SDP ", "Scitex Corporation, Ltd."},
            { "Sdp ", "Scitex Corporation, Ltd."},
            { "sdp ", "Scitex Corporation, Ltd."},
            { "SEC ", "SAMSUNG ELECTRONICS CO.,LTD"},
            { "SEIK", "Seiko Instruments U.S.A., Inc."},
            { "SEIk", "Seikosha"},
            { "SGUY", "ScanGuy.com"},
            { "SHAR", "Sharp Laboratories"},
            { "SICC", "International Color Consortium"},
            { "siwi", "SIWI GRAFIKA CORPORATION"},
            { "SONY", "SONY Corporation"},
            { "Sony", "Sony Corporation"},
            { "SPCL", "SpectraCal"},
            { "STAR", "Star"},
            { "STC ", "Sampo Technology Corporation"},
            { "TALO", "Talon Technology Corporation"},
            { "TAND", "Tandy"},
            { "TATU", "Tatung Co. of America, Inc."},
            { "TAXA", "TAXAN America, Inc."},
            { "TDS ", "Tokyo Denshi Sekei K.K."},
            { "TECO", "TECO Information Systems, Inc."},
            { "TEGR", "Tegra"},
            { "TEKT", "Tektronix, Inc."},
            { "TI  ", "Texas Instruments"},
            { "TMKR", "TypeMaker Ltd."},
            { "TOSB", "TOSHIBA corp."},
            { "TOSH", "Toshiba, Inc."},
            { "TOTK", "TOTOKU ELECTRIC Co., LTD"},
            { "TRIU", "Triumph"},
            { "TSBT", "TOSHIBA TEC CORPORATION"},
            { "TTX ", "TTX Computer Products, Inc."},
            { "TVM ", "TVM Professional Monitor Corporation"},
            { "TW  ", "TW Casper Corporation"},
            { "ULSX", "Ulead Systems"},
            { "UNIS", "Unisys"},
            { "UTZF", "Utz Fehlau & Sohn"},
            { "VARI", "Varityper"},
            { "VIEW", "Viewsonic"},
            { "VISL", "Visual communication"},
            { "VIVO", "Vivo Mobile Communication Co., Ltd"},
            { "WANG", "Wang"},
            { "WLBR", "Wilbur Imaging"},
            { "WTG2", "Ware To Go"},
            { "WYSE", "WYSE Technology"},
            { "XERX", "Xerox Corporation"},
            { "XRIT", "X-Rite"},
            { "yxym", "YxyMaster GmbH"},
            { "Z123", "Lavanya's test Company"},
            { "Zebr", "Zebra Technologies Inc"},
            { "ZRAN", "Zoran Corporation"}
        };

        /// <summary>
        /// Maps the escaped profile class signature from bytes 12 to 15 to its display text. Keys
        /// are exact four-character strings, so a key with a trailing space, such as "mid ", must
        /// keep that space.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> kValuesProfileClass = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "abst", "Abstract profile"},
            { "cenc", "Color encoding space profile"},
            { "link", "Device link profile"},
            { "mid ", "Multiplex identification profile"},
            { "mlnk", "Multiplex link profile"},
            { "mntr", "Display device profile"},
            { "mvis", "Multiplex visualization profile"},
            { "nkpf", "Nikon input device profile (NON-STANDARD!)"},
            { "nmcl", "Named color profile"},
            { "prtr", "Output device profile"},
            { "scnr", "Input device profile"},
            { "spac", "Color space conversion profile"}
        };

        /// <summary>
        /// Holds only the platform signatures that customDescription can name. Any other value at
        /// bytes 40 to 43 prints as "&lt;unknown&gt;" followed by the stored value text.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> kValuesPrimaryPlatform = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "APPL", "Apple Computer Inc."},
            { "MSFT", "Microsoft Corporation"},
            { "SGI ", "Silicon Graphics Inc."},
            { "SUNW", "Sun Microsystems Inc."},
            { "TGNT", "Taligent Inc."}
        };

        /// <summary>
        /// The rendering intent names, indexed directly by byte 67. The guard in customDescription
        /// only allows indexes 0 to 3, so the guard and this array must grow together.
        /// </summary>
        private static string[] kValuesRenderingIntent = 
        {
            "Perceptual", "Media-relative colorimetric", "Saturation", "ICC-absolute colorimetric"
        };
    }
}
