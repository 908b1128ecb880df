/*
 * Converts text between Shift-JIS (code page 932), UTF-16 and UTF-8, and to and from the form
 * Shift-JIS bytes take when read as code page 850. It also translates bone and morph names between
 * Japanese and English forms through one lookup table. The byte converters can pass their result
 * through convertToUniversal. Both name lookups first fold full-width ASCII to ordinary ASCII,
 * then scan theStrings group by group; if nothing matches, they strip a known suffix, translate
 * the rest and add the suffix back. The two code-page Encoding objects are static, created on
 * first use and shared by every method.
 */
using System;
using System.IO;
using System.Text;

namespace Rendering.FileIO {

	// Statics for unicode → ANSI and vice-versa
	public static class UniText {
		/// <summary>
		/// Reads the whole file as Shift-JIS and writes it back as UTF-8. File.WriteAllText with
		/// Encoding.UTF8 puts a byte-order mark at the start of destFile. destFile may be the same
		/// path as fileName, because the source is read completely before anything is written.
		/// </summary>
		public static void convertFile_ShiftJIS_to_UTF8 (string fileName, string destFile) {
			// Created lazily and cached in a static field, so later calls reuse the same Encoding.
			if (encodeShiftJIS==null) {
				encodeShiftJIS =Encoding.GetEncoding(932);
			}
			string text =File.ReadAllText(fileName,encodeShiftJIS);
			byte[] utfBytes =Encoding.Convert(encodeShiftJIS,Encoding.UTF8,encodeShiftJIS.GetBytes(text));
			File.WriteAllText(destFile,Encoding.UTF8.GetString(utfBytes),Encoding.UTF8);
		}

		/// <summary>
		/// Decodes length bytes starting at startIndex as Shift-JIS and returns them as a string.
		/// With makeUniversal the string is also mapped through convertToUniversal, so a recognised
		/// Japanese bone name comes back in its English form.
		/// </summary>
		public static string convertBytes_ShiftJIS_to_UTF8 (byte[] data, int startIndex, int length, bool makeUniversal) {
			if (encodeShiftJIS==null) {
				encodeShiftJIS =Encoding.GetEncoding(932);
			}
			byte[] utfBytes = Encoding.Convert(encodeShiftJIS,Encoding.UTF8,data,startIndex,length);
			if (makeUniversal) {
				return convertToUniversal(Encoding.UTF8.GetString(utfBytes));
			}
			else {
				return Encoding.UTF8.GetString(utfBytes);
			}
		}

		/// <summary>
		/// Encoding.Unicode is little-endian UTF-16, so length counts bytes, two per code unit.
		/// </summary>
		public static string convertBytes_UTF16_to_UTF8 (byte[] data, int startIndex, int length, bool makeUniversal) {
			byte[] utfBytes =Encoding.Convert(Encoding.Unicode,Encoding.UTF8,data,startIndex,length);
			if (makeUniversal) {
				return convertToUniversal(Encoding.UTF8.GetString(utfBytes));
			}
			return Encoding.UTF8.GetString(utfBytes);
		}

		/// <summary>
		/// The bytes are taken to be UTF-8 already and are decoded without any conversion.
		/// </summary>
		public static string convertBytes_to_UTF8 (byte[] data, int startIndex, int length, bool makeUniversal) {
			if (makeUniversal) {
				return convertToUniversal(Encoding.UTF8.GetString(data,startIndex,length));
			}
			return Encoding.UTF8.GetString(data,startIndex,length);
		}

		// Garbage ASCII means the kind of text that is output by most software when there is a Japanese
		// character in its filepath but no support for handling filepaths as unicode:
		public static string convert_Japanese_to_garbageASCII (string text) {
			// Encodes text as Shift-JIS bytes, then reads those bytes as code page 850, where
			// every byte is one character. A two-byte Shift-JIS character therefore becomes two
			// characters.
			if (encodeExtendedASCII==null) {
				encodeExtendedASCII =Encoding.GetEncoding(850);
			}
			if (encodeShiftJIS==null) {
				encodeShiftJIS =Encoding.GetEncoding(932);
			}
			byte[] utfBytes =Encoding.UTF8.GetBytes(text);
			byte[] garbageBytes =Encoding.Convert(Encoding.UTF8,encodeShiftJIS,utfBytes);
			garbageBytes =Encoding.Convert(encodeExtendedASCII,Encoding.UTF8,garbageBytes);
			// Four box-drawing characters that code page 850 can produce are replaced with
			// look-alike characters in the returned text.
			return Encoding.UTF8.GetString(garbageBytes)
			.Replace('║','¦').Replace('═','-').Replace('╣','¦').Replace('┌','+');
		}

		/// <summary>
		/// Reverses that step: the string is encoded back to code page 850 bytes, which recovers
		/// the byte values, and those bytes are decoded as Shift-JIS. Characters that have no code
		/// page 850 form cannot give back their bytes.
		/// </summary>
		public static string convert_garbageASCII_to_Japanese (string text) {
			if (encodeExtendedASCII==null) {
				encodeExtendedASCII =Encoding.GetEncoding(850);
			}
			if (encodeShiftJIS==null) {
				encodeShiftJIS =Encoding.GetEncoding(932);
			}
			byte[] utfBytes =Encoding.UTF8.GetBytes(text);
			byte[] sjisBytes1 =Encoding.Convert(Encoding.UTF8,encodeExtendedASCII,utfBytes);
			byte[] sjisBytes2 =Encoding.Convert(encodeShiftJIS,Encoding.UTF8,sjisBytes1);
			return Encoding.UTF8.GetString(sjisBytes2);
		}

		// ==== better language ⇔ bone standard ====

		public static string convertToUniversal (string text) {
			// Returns the first entry of the group in theStrings that contains text. This holds
			// whether text matched an alias or that first entry itself, so English names map to
			// themselves. Each group ends with null, and the table ends with an extra null.
			text =convertFullWidthCharacters(text);
			// b holds the start index of the current group, while i scans every entry.
			int b =0;
			int i =0;
			do {
				// A null closes a group, so the next group starts right after it. For example, the
				// null at index 2, after root ground and 全ての親, sets b to 3.
				if (theStrings[i]==null) {
					// increment counter to skip the MMD string
					b =i+1;
				}
				else if (text.Equals(theStrings[i])) {
					return theStrings[b];
				}
				i++;
			} while (theStrings[b]!=null);
			// If no entry matches, a trailing 先, D or EX is stripped, the rest is translated
			// recursively, and an English suffix is appended. For example, 左ひじ先 becomes arm left
			// elbow destination. If the recursion does not change the rest, the text falls through
			// unchanged.
			if (text.EndsWith("先")) {
				// check without "先" and then add " destination"
				string text1 =text.Substring(0,text.Length-1);
				string text2 =convertToUniversal(text1);
				if (!text2.Equals(text1)) {
					// add Universal "destination" that stands for 先 in JPN
					return text2+" destination";
				}
			}
			else if (text.EndsWith("D")) {
				// check without "D" and then add " D"
				string text1 =text.Substring(0,text.Length-1);
				// A full-width Ｄ has already been folded to ASCII D, so it is caught here as well;
				// 左足D gives leg left thigh D.
				string text2 =convertToUniversal(text1);
				if (!text2.Equals(text1)) {
					// add Universal "D" that stands for D in JPN
					return text2+" D";
				}
			}
			else if (text.EndsWith("EX")) {
				// check without "EX" and then add " EX"
				string text1 =text.Substring(0,text.Length-2);
				// EX is two characters, so two are removed; 左足首EX gives leg left ankle EX.
				string text2 =convertToUniversal(text1);
				if (!text2.Equals(text1)) {
					// add Universal "EX" that stands for EX in JPN
					return text2+" EX";
				}
			}
			// Unrecognised text, including an empty string, comes back with only the full-width
			// folding applied.
			return text;
		}

		/// <summary>
		/// Returns the second entry of the group that contains text, which the table holds as the
		/// Japanese name. For example, center and arm left hand thumb 1 give センター and 左親指0. In the
		/// eyelid groups the second entry is an English name, so those come back in English.
		/// </summary>
		public static string convertToMMD (string text) {
			text =convertFullWidthCharacters(text);
			int i =0;
			// b starts at 1, the second entry of the first group, and after each null it moves to
			// i+2, the second entry of the next group.
			int b =1;
			do {
				if (theStrings[i]==null) {
					// increment counter to skip the English string
					b =i+2;
				}
				else if (text.Equals(theStrings[i])) {
					return theStrings[b];
				}
				i++;
			} while (b<theStrings.Length && theStrings[b]!=null);
			// Removes the 12 characters of " destination", including its leading space, translates
			// the rest and appends 先 if the rest was recognised. D and EX suffixes get no special
			// handling here.
			if (text.EndsWith(" destination")) {
				// check without " destination" and then add "先"
				string text1 =text.Substring(0,text.Length-12);
				string text2 =convertToMMD(text1);
				if (!text2.Equals(text1)) {
					return text2+"先";
				}
			}
			return text;
		}

		/// <summary>
		/// Maps the full-width forms U+FF01–U+FF5E to ASCII U+0021–U+007E by subtracting 0xFF00 and
		/// adding 0x20. For example, Ａ (U+FF21) becomes A (U+0041), and U+FF00 becomes a space.
		/// Half-width katakana lie above U+FF5E and stay as they are, so table names such as 左ｽｶｰﾄ前
		/// still match.
		/// </summary>
		private static string convertFullWidthCharacters (string text) {
			for (int i=0;i<text.Length;i++) {
				if ((text[i]>=0xff00) && (text[i]<=0xff5e)) {
					// Each replacement swaps one character for one, so the length and the index i
					// stay valid; a new string is built for every replaced character.
					text =text.Substring(0,i)+(char)(text[i]-0xff00+0x20)+text.Substring(i+1);
				}
			}
			return text;
		}

		// ==== Local Variables ====

		/// <summary>
		/// A list of common Japanese in bone/morph names with their Universal equivalents
		/// </summary>
		private static string[] theStrings =new string[] {
			// BASICS
			"root ground","全ての親",null,
			"root hips","腰",null,
			"center","センター",null,
			"center0","センター0",null,
			"groove","グルーブ",null,
			"spine lower","上半身","spine","spine 1",null,
			"spine middle 1","上半身2","spine1","spine middle",null,
			"spine middle 2","上半身2.5","spine2",null,
			"spine upper","上半身3","spine 2","spine3",null,
			"pelvis","下半身",null,
			// SEXY BITS
			"breasts","胸",null,
			"breast left base","左胸基","Breast_Left_base",null,
			"breast left","左胸1","左胸","左乳","左ちち","breast left 1",null,
			"breast left 2","左乳首","左胸上2",null,
			"breast left 3","左胸3",null,
			"breast left also","左胸_0_1",null,
			"breast left extra","左胸2",null,
			"breast right base","右胸基","Breast_Right_base",null,
			"breast right","右胸1","右胸","右乳","右ちち","breast right 1",null,
			"breast right 2","右乳首","右胸上2",null,
			"breast right 3","右胸3",null,
			"breast right also","右胸_0_1",null,
			"breast right extra","右胸2",null,
			"left labia","左陰唇",null,
			"right labia","右陰唇",null,
			// LIMBS
			"arm left shoulder 1","左肩","arm left shoulder a",null,
			"arm left shoulder 2","左腕","arm left shoulder b",null,
			"arm left elbow","左ひじ","arm left forearm",null,
			"arm left wrist","左手首","arm left hand",null,
			"arm right shoulder 1","右肩","arm right shoulder a",null,
			"arm right shoulder 2","右腕","arm right shoulder b",null,
			"arm right elbow","右ひじ","arm right forearm",null,
			"arm right wrist","右手首","arm right hand",null,
			"leg left thigh","左足",null,
			"leg left knee","左ひざ",null,
			"leg left ankle","左足首","leg left foot",null,
			"leg left toes","左つま先","足首_L_","左足首_","左足首先","左足先","leg left foot toes",null,
			"leg right thigh","右足",null,
			"leg right knee","右ひざ",null,
			"leg right ankle","右足首","leg right foot",null,
			"leg right toes","右つま先","足首_R_","右足首_","右足首先","右足先","leg right foot toes",null,
			// HEAD
			"head neck lower","首",null,
			"head neck middle","首の中央",null,
			"head neck upper","頭",null,
			// FACE
			"head jaw","下顎","顎",null,
			"head tongue 1","舌1","舌",null,
			"head tongue 2","舌2",null,
			"head tongue 3","舌3",null,
			"head eyeball left","左目",null,
			"head eyeball right","右目",null,
			// EYES
			"head eyelid left both","head eyelid left both",null,
			"head eyelid left lower","head eyelid left lower",
				"head eyelid left low 2","head eyelid lower l 2","head eyelid lower left","head eyelid lower left 2",null,
			"head eyelid left lower a","head eyelid left lower a",
				"head eyelid left low 1","head eyelid lower l 1","head eyelid lower left 1",null,
			"head eyelid left lower b","head eyelid left lower b",
				"head eyelid left low 3","head eyelid lower l 3","head eyelid lower left 3",null,
			"head eyelid left upper","head eyelid left upper",
				"head eyelid left up 2","head eyelid upper l 2","head eyelid upper left","head eyelid upper left 2",null,
			"head eyelid left upper a","head eyelid left upper a",
				"head eyelid left up 1","head eyelid upper l 1","head eyelid upper left 1",null,
			"head eyelid left upper b","head eyelid left upper b",
				"head eyelid left up 3","head eyelid upper l 3","head eyelid upper left 3",null,
			"head eyelid right both","head eyelid right both",null,
			"head eyelid right lower","head eyelid right lower",
				"head eyelid right low 2","head eyelid lower r 2","head eyelid lower right","head eyelid lower right 2",null,
			"head eyelid right lower a","head eyelid right lower a",
				"head eyelid right low 1","head eyelid lower r 1","head eyelid lower right 1",null,
			"head eyelid right lower b","head eyelid right lower b",
				"head eyelid right low 3","head eyelid lower r 3","head eyelid lower right 3",null,
			"head eyelid right upper","head eyelid right upper",
				"head eyelid right up 2","head eyelid upper r 2","head eyelid upperr r 2","head eyelid upper right","head eyelid upper right 2",null,
			"head eyelid right upper a","head eyelid right upper a",
				"head eyelid right up 1","head eyelid upper r 2","head eyelid upperr r 1","head eyelid upper right 1",null,
			"head eyelid right upper b","head eyelid right upper b",
				"head eyelid right up 3","head eyelid upper r 2","head eyelid upperr r 3","head eyelid upper right 3",null,
			// ARM TWISTS
			"arm left assist","左腕補助","arm left shoulder 2 ctr","arm left shoulder ctr1","arm left shoulder adj 2",
				"arm left fix",null,
			"arm left twist","左腕捩","arm left shoulder 2 ctr2","arm left shoulder ctr2","arm left up 1",null,
			"arm left hand twist","左手捩","arm left elbow ctr2","arm left adjusts elbow ctr1",
				"arm left low",null,
			"arm right assist","右腕補助","arm right shoulder 2 ctr","arm right shoulder ctr1","arm right shoulder adj 2",
				"arm right fix",null,
			"arm right twist","右腕捩","arm right shoulder 2 ctr2","arm right shoulder ctr2","arm right up 1",null,
			"arm right hand twist","右手捩","arm right elbow ctr2","arm right adjusts elbow ctr1",
				"arm right low",null,
			// HANDS
			"arm left hand","左手",null,
			"arm right hand","右手",null,
			"arm left finger 1a","左親指0","arm left hand thumb 1",null,
			"arm left finger 1b","左親指1","arm left hand thumb 2",null,
			"arm left finger 1c","左親指2","arm left hand thumb 3",null,
			"arm left finger 2a","左人指1","arm left hand index 1",null,
			"arm left finger 2b","左人指2","arm left hand index 2",null,
			"arm left finger 2c","左人指3","arm left hand index 3",null,
			"arm left finger 3a","左中指1","arm left hand middle 1",null,
			"arm left finger 3b","左中指2","arm left hand middle 2",null,
			"arm left finger 3c","左中指3","arm left hand middle 3",null,
			"arm left finger 4a","左薬指1","arm left hand ring 1",null,
			"arm left finger 4b","左薬指2","arm left hand ring 2",null,
			"arm left finger 4c","左薬指3","arm left hand ring 3",null,
			"arm left finger 5a","左小指1","arm left hand pinky 1",null,
			"arm left finger 5b","左小指2","arm left hand pinky 2",null,
			"arm left finger 5c","左小指3","arm left hand pinky 3",null,
			"arm left finger 5 base","左小指ベース",null,
			"arm right finger 1a","右親指0","arm right hand thumb 1",null,
			"arm right finger 1b","右親指1","arm right hand thumb 2",null,
			"arm right finger 1c","右親指2","arm right hand thumb 3",null,
			"arm right finger 2a","右人指1","arm right hand index 1",null,
			"arm right finger 2b","右人指2","arm right hand index 2",null,
			"arm right finger 2c","右人指3","arm right hand index 3",null,
			"arm right finger 3a","右中指1","arm right hand middle 1",null,
			"arm right finger 3b","右中指2","arm right hand middle 2",null,
			"arm right finger 3c","右中指3","arm right hand middle 3",null,
			"arm right finger 4a","右薬指1","arm right hand ring 1",null,
			"arm right finger 4b","右薬指2","arm right hand ring 2",null,
			"arm right finger 4c","右薬指3","arm right hand ring 3",null,
			"arm right finger 5a","右小指1","arm right hand pinky 1",null,
			"arm right finger 5b","右小指2","arm right hand pinky 2",null,
			"arm right finger 5c","右小指3","arm right hand pinky 3",null,
			"arm right finger 5 base","右小指ベース",null,
			// FINGERS
			"arm left finger 1","左親指",null,
			"arm left finger 2","左人差指","左人指",null,
			"arm left finger 3","左中指",null,
			"arm left finger 4","左薬指",null,
			"arm left finger 5","左小指",null,
			"arm right finger 1","右親指",null,
			"arm right finger 2","右人差指","右人指",null,
			"arm right finger 3","右中指",null,
			"arm right finger 4","右薬指",null,
			"arm right finger 5","右小指",null,
			// OUTFIT
			"chest left","左胸の",null,
			"chest right","右胸の",null,
			"arm left sleeve","左袖",null,
			"arm right sleeve","右袖",null,
			"arm sleeve","袖",null,
			// WEARABLES
			"skirt side","腰飾り",null,
			"skirt left front","左ｽｶｰﾄ前",null,
			"skirt left back","左ｽｶｰﾄ後",null,
			"skirt right front","右ｽｶｰﾄ前",null,
			"skirt right back","右ｽｶｰﾄ後",null,
			"skirt left ahead","左スカート前",null,
			"skirt left rear","左スカート後",null,
			"skirt right ahead","右スカート前",null,
			"skirt right rear","右スカート後",null,
			// PROPS
			"microphone","マイク",null,
			"headset","ヘッドセット",null,
			"for attachment","アタッチメント用",null,
			"for glasses","めがね用",null,
			"arm left hand possession","左持ち手",null,
			"arm left hand possession +","+左持ち手",null,
			"arm right hand possession","右持ち手",null,
			"arm right hand possession +","+右持ち手",null,
			// REBIND
			"upper body 2","上半身2",null,
			"head eyeball both","両目",null,
			"head eyeball left light","左目光",null,
			"head eyeball right light","右目光",null,
			"hair parent","髪親",null,
			"hair posterior origin","後髪元",null,
			"hair bangs origin","前髪元",null,
			// SECONDARY MOTIONS
			"tie1","ﾈｸﾀｲ1",null,
			"tie2","ﾈｸﾀｲ2",null,
			"tie3","ﾈｸﾀｲ3",null,
			"tie4","ﾈｸﾀｲ4",null,
			"hair1","前髪1",null,
			"hair2","前髪2",null,
			"hair3","前髪3",null,
			"twintail1 left","左髪1",null,
			"twintail2 left","左髪2",null,
			"twintail3 left","左髪3",null,
			"twintail4 left","左髪4",null,
			"twintail5 left","左髪5",null,
			"twintail6 left","左髪6",null,
			"twintail7 left","左髪7",null,
			"twintail8 left","左髪8",null,
			"twintail9 left","左髪9",null,
			"twintail10 left","左髪10",null,
			"twintail1 right","右髪1",null,
			"twintail2 right","右髪2",null,
			"twintail3 right","右髪3",null,
			"twintail4 right","右髪4",null,
			"twintail5 right","右髪5",null,
			"twintail6 right","右髪6",null,
			"twintail7 right","右髪7",null,
			"twintail8 right","右髪8",null,
			"twintail9 right","右髪9",null,
			"twintail10 right","右髪10",null,
			// OTHER BITS
			"ik tie","ﾈｸﾀｲIK",null,
			"ik left twintail","左髪IK",null,
			"ik right twintail","右髪IK",null,
			"ik left leg","左足IK",null,
			"ik right leg","右足IK",null,
			"ik left toes","左つま先IK",null,
			"ik right toes","右つま先IK",null,
			"ik left leg parent","腰キャンセル左",null,
			"ik right leg parent","腰キャンセル左右",null,
			"waist cancel left","腰キャンセル左",null,
			"waist cancel right","腰キャンセル右",null,
			// SPECIALS
			"shape a","あ",null,
			"shape e","え",null,
			"shape i","い",null,
			"shape o","お",null,
			"shape u","う",null,
			"shape niyari","にやり",null,
			"shape mabataki","まばたき",null,
			"shape hau","はぅ",null,
			"shape warai","笑い",null,
			"shape wink","ウィンク",null,
			"shape majime","真面目",null,
			"shape komaru","困る",null,
			"shape nikori","にこり",null,
			"shape ikari","怒り",null,
			"shape ue","上",null,
			"shape sita","下",null,
			// EXTRA
			"Miku Hatsune","初音ミク",null,
			"Neru Akita","亞北ネル",null,
			"Meiko Sakine","咲音メイコ",null,
			"Rin Kagamine","鏡音リン",null,
			"Ren Kagamine","鏡音レン",null,
			"Kaito","カイト",null,
			"Haku Yowane","弱音ハク",null,
			null
		};

		// -- UTF8

		private static Encoding encodeShiftJIS =null;

		/// <summary>
		/// Holds the code page 850 encoding used for the mis-decoded form. Like encodeShiftJIS, it
		/// stays null until the first method that needs it runs.
		/// </summary>
		private static Encoding encodeExtendedASCII =null;
	}

}
