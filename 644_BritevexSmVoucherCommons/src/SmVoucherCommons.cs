/*
 * Turns a double into words in Vietnamese or English. SmVoucherCommons picks a reader and its
 * texts. ReadNumber.Read splits the value into a whole part and a decimal part with GetInteger and
 * GetDecimal. The language subclass's Read(integer, decimal) then reads each part as a whole
 * number, puts the point text between them, wraps the result in the begin and end texts and
 * upper-cases the first character. The ReadNumberSetting held by each reader decides whether the
 * decimal part means cents or the digits written after the point.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Britevex.SmVoucherCommons
{
	// A wrapper class
	public class SmVoucherCommons
	{
		public static string Read( double number )
		{
			// Cents mode is off here, so 12.5 gives decimal 5 (the digits after the point), read
			// as " năm" after the point text.
			VietnameseNumberReader t = new VietnameseNumberReader("", " phẩy ", "", false);
			return t.Read(number);
		}
		public static string ReadEng( double number )
		{    
			EnglishNumberReader t = new EnglishNumberReader("", " Dollar ", "Cent", true );
			// In cents mode 12.5 gives 50 and reads roughly "Twelve Dollar Fifty Cent". When the
			// cents are 0, a second reader puts " Dollar " in the end slot, so 12 reads "Twelve
			// Dollar" with no point text.
			if ( t.GetDecimal( number ) == 0 )
				t = new EnglishNumberReader("", "", " Dollar ", true );
			return t.Read( number );
		}

        public static string ReadEng2(double number,  string sBegin, string sPoint, string sEnd, bool bDiv100)
        {
            // A value with no cents moves sPoint into the end slot and drops sEnd.
            EnglishNumberReader t = (number * 100 % 100 == 0)? 
                new EnglishNumberReader(sBegin, "", sPoint, bDiv100):
                new EnglishNumberReader(sBegin, sPoint, sEnd, bDiv100);
            return t.Read(number);
        }
	}

	/// <summary>
	/// This class contain common methods 
	/// </summary>
	public class ReadNumber
	{
		/// <summary>
		/// This is a struct, so each reader owns its own copy and the constructors write straight
		/// into it.
		/// </summary>
		protected ReadNumberSetting Setting;
		public virtual string Read( double nNumber )
		{
			return Read(GetInteger(nNumber), GetDecimal(nNumber));
		}

		/// <summary>
		/// Read two numbers.
		/// </summary>
		/// <param name="nIntger">Integer part</param>
		/// <param name="nDecimal">Decimal part</param>
		/// <returns></returns>
		public virtual string Read(double nIntger, double nDecimal)
		{
			return "";
		}
		public double GetInteger( double nNum )
		{
			// The % operator keeps the sign, so this truncates toward zero: -2.7 gives -2.
			return nNum - nNum % 1;
		}
		public double GetDecimal( double nNum )
		{
			double n;
			if (Setting.IsMultiplicationForHundred == true)// the new way: phan khu \ 100
			{
				n = nNum - (nNum - nNum % 1);
				// Math.Round on a decimal rounds halves to even: 0.125 gives 12.5, which rounds to
				// 12; 3.456 gives 45.6, which rounds to 46.
				return (double)Math.Round((decimal)(n * 100) / 1M, 0);
			}

			// Invariant formatting makes the separator ".": 3.25 gives "3.25", then "25", then 25.
			// Text with no "." gives 0.
			string n1 = ( nNum * 1 ).ToString(CultureInfo.InvariantCulture);
			int nIndex = n1.IndexOf(".");
			if ( nIndex > 0 )
			{

				n1 = n1.Substring(nIndex+1);
		
				while ( n1.EndsWith( "0" ) )
				{
					n1 = n1.Substring(0, n1.Length - 1);
				}

				// If the digits fail to parse, the decimal part counts as 0.
				try
				{
					return double.Parse(n1);
				}
				catch( Exception)
				{
					return 0;
				}
			}
			else
				return 0;
		}
    
		public ReadNumber()
		{
			// The text fields stay null here; string concatenation treats null as empty.
			Setting.IsMultiplicationForHundred = true;
		}
		public ReadNumber( ReadNumberSetting ReadSetting )
		{
			// The struct is copied, so later changes to the caller's setting do not reach this
			// reader.
			Setting = ReadSetting;
		}
		public ReadNumber( string sBegin, string sPoint, string sEnd )
		{
			Setting.BeginText = sBegin;
			Setting.PointText = sPoint;
			Setting.EndText = sEnd;

			Setting.IsMultiplicationForHundred = true;
		}
		public ReadNumber( string sBegin, string sPoint, string sEnd, bool bDiv100 )
		{
			Setting.BeginText = sBegin;
			Setting.PointText = sPoint;
			Setting.EndText = sEnd;
			
			Setting.IsMultiplicationForHundred = bDiv100;
		}
	}

	public class VietnameseNumberReader : ReadNumber
	{
		String readFourAs, readOddAs;
		public string ReadFourAs
		{
			get
			{
				return readFourAs;
			}
			set
			{
				readFourAs = value;
			}
		}
		public string ReadOddAs
		{
			get
			{
				return readOddAs;
			}
			set
			{
				readOddAs = value;
			}
		}

		/// <summary>
		/// ReadGroup3Num indexes this array by digit value, 0 to 9.
		/// </summary>
		protected String[] Digits = {" không", " một", " hai", " ba", " bốn", " năm", " sáu", " bảy", " tám", " chín", " mười", " mốt", " tư", " lăm"};
    
		public VietnameseNumberReader() : base()
		{
			ReadFourAs = Digits[4];
			ReadOddAs = " linh";
			this.Setting.PointText = " phẩy";
		}

		public VietnameseNumberReader( string sBegin, string sPoint, string sEnd ) : base( sBegin, sPoint, sEnd )
		{
			ReadFourAs = Digits[4];
			ReadOddAs = " linh";
		}

		public VietnameseNumberReader( string sBegin, string sPoint, string sEnd, bool bDiv100 ) : base( sBegin, sPoint, sEnd, bDiv100 )
		{
			ReadFourAs = Digits[4];
			ReadOddAs = " linh";
		}

		/// <summary>
		/// Index 1 is the units group; indexes 2 to 5 add the word for thousands, millions,
		/// billions and thousands of billions. Any other index adds no word.
		/// </summary>
		private string Scale( int nIndex) 
		{
			switch (nIndex) 
			{
				case 0:
					return "";
				case 1:
					return "";
				case 2:
					return " nghìn";
				case 3:
					return " triệu";
				case 4:
					return " tỷ";
				case 5:
					return " nghìn tỷ";
				default:
					return "";
			}
    }
    
		public override string Read( double nIntger, double nDecimal )
		{
			Debug.WriteLine("============Vietnamese======================");
			Debug.WriteLine("Integer: " + nIntger.ToString());
			Debug.WriteLine("Decimal: " + nDecimal.ToString());

			// When both parts are zero, the result skips the begin and end texts.
			if (nIntger == 0 && nDecimal == 0 )
				return "Không";
			string n = ReadNum(nIntger).Trim();
			
            // The decimal part is read as a whole number. A zero integer part still reads "Không"
            // before the point text.
            if (nDecimal > 0)
                n = n + " " + Setting.PointText + " " + ReadNum(nDecimal).Trim();

			n = Setting.BeginText + " " + n.Trim() + " " + Setting.EndText;
			// This upper-cases the first character of the joined text, which is the first
			// character of BeginText when that text is not empty.
			n = n.Substring(0, 1).ToUpper() + n.Substring(1);
			return n;
		}

		//Read a whole number
		private string ReadNum( double nNum )
		{
			if ( nNum == 0 )
				return "Không";
			string Result = "";

			double n1 = nNum - nNum % 1;			
			
			int n2 = 1;

			// The division below is not truncated: 1234 gives 1.234, then 0.001234, and so on.
			// Later passes take an int part of 0 and add empty text, and the loop ends once
			// repeated division reaches 0.
			while ( n1 > 0)
			{
				// The third argument is true only when the whole number has a single group (under
				// 1000).
				Result = ReadGroup3Num(n1, n2, nNum < 1000) + Result;
				n1 = n1 / 1000;
				n2 ++;
			}
			return Result;
		}
    
		private string ReadGroup3Num(double nNum, int nGroupIndex, bool bIsOneGroupOnly )
		{
      
			int n = (int)(nNum % 1000);
      
			int nHundred = n / 100;
			int nTen = ( n % 100 ) / 10;
			int nOdd = n % 10;
			
			string sResult = "";
			if (nNum == 0) 
				return "";
      
			if (nHundred == 0 && nTen == 0 && nOdd == 0 ) return "";
			// A lone digit reads bare in a higher group or in a single-group number: 5 reads "
			// năm" and 5000 reads " năm nghìn". In the units group of a larger number it falls
			// through to ReadOddAs, so 1005 reads " một nghìn linh năm".
			if (nHundred == 0 && nTen == 0 && nOdd != 0 && (nGroupIndex > 1 || bIsOneGroupOnly )) return Digits[nOdd] + Scale( nGroupIndex);
			if ( nHundred > 0 )
				sResult = sResult + Digits[nHundred] + " trăm";

			if ( nTen == 0 )
			{
				if ( nOdd != 0 )
				{
					sResult += ReadOddAs;
					if ( nOdd == 4 )
						sResult += ReadFourAs;
					else
						sResult += Digits[nOdd];
				}
			}
			else if (nTen == 1 )
			{
				// 15 reads " mười lăm" and 11 reads " mười một".
				sResult = sResult + " mười";
				if ( nOdd == 5 )
					sResult += " lăm";
				else if ( nOdd > 0 )
					sResult += Digits[nOdd];
			}
			else
			{
				// 21 reads " hai mươi mốt". A final 4 uses ReadFourAs only in groups above units.
				sResult = sResult + Digits[nTen] + " mươi";
				if ( nOdd == 5 )
					sResult += " lăm";
				else if ( nOdd != 0 )
				{
						if ( nOdd == 1 )
							sResult += " mốt";
						else if ( nOdd == 4 && nGroupIndex > 1)
							sResult += ReadFourAs;
						else
							sResult += Digits[nOdd];
				}
			}
			return sResult + Scale( nGroupIndex);
		}
	}

	/// <summary>
	/// English version.
	/// </summary>
	public class EnglishNumberReader : ReadNumber
	{
		/// <summary>
		/// Each word fills a fixed 9-character field, so the word for n starts at n*9 and Trim
		/// removes the padding.
		/// </summary>
		protected string cDigits = "Zero     One      Two      Three    Four     Five     Six      Seven    Eight    Nine     Ten      Eleven   Twelve   Thirteen Fourteen Fifteen  Sixteen  SeventeenEighteen NineTeen ";
		/// <summary>
		/// The field for tens digit d starts at (d-1)*9, so 20 maps to the second field.
		/// </summary>
		protected string cTens = "Ten      Twenty   Thirty   Forty    Fifty    Sixty    Seventy  Eighty   Ninety   ";
		protected string cScale = "         Thousand Million  Billion  Trillion *********";

		public EnglishNumberReader() : base()
		{
			Setting.IsMultiplicationForHundred = true;
		}

		public EnglishNumberReader( string sBegin, string sPoint, string sEnd ) : base( sBegin, sPoint, sEnd )
		{
		}

		public EnglishNumberReader( string sBegin, string sPoint, string sEnd, bool bDiv100 ) : base( sBegin, sPoint, sEnd, bDiv100 )
		{
		}

		public override string Read( double nIntger, double nDecimal )
		{
			Debug.WriteLine("============English======================");
			Debug.WriteLine("Integer: " + nIntger.ToString());
			Debug.WriteLine("Decimal: " + nDecimal.ToString());

			if (nIntger == 0 && nDecimal == 0 )
				return "Zero";
			string n = ReadNum(nIntger).Trim();
			
			if (nDecimal > 0)
				n = n + " " + Setting.PointText + " " + ReadNum(nDecimal).Trim();

			n = Setting.BeginText + " " + n.Trim() + " " + Setting.EndText;
			n = n.Substring(0, 1).ToUpper() + n.Substring(1);
			return n;
		}

		private string ReadNum( double nNum )
		{
			double n = nNum;
			string s = "";
			string s1 = "";
			int i = 0;
			int i1 = 0;

			while ( n > 0 )
			{
				// n2 holds the lowest three digits left. As in the Vietnamese reader, n is divided
				// without truncation, so passes after the last group get 0 and leave s unchanged.
				int n2 = (int)(n % 1000); //part 1000
				n = n / 1000;

				int h = n2 / 100;
				int t = n2 % 100;

				s1 = "";
				if ( h > 0 )
					s1 = s1 + cDigits.Substring(h * 9, 9).Trim() + " Hundred " ;

				if ( t != 0 )
				{
					if ( t < 20 )
						s1 += cDigits.Substring(t * 9, 9).Trim();
					else
					{
						i = t % 10;
						// For 47, i becomes 7 and t becomes 3, giving "Forty" plus the padded "
						// Seven", which the later Trim calls clean up.
						t = (int)(t / 10) - 1;
						s1 += cTens.Substring(t * 9, 9).Trim();
						if ( i > 0 )
							s1 = s1 + " " + cDigits.Substring(i * 9, 9);
					}
				}
				// i1 counts groups from units upward. A zero group adds no scale word, so
				// 1,000,005 reads "One Million Five".
				if ( i1 > 0 )
				{
					if ( n2 > 0 )
						s = (s1.Trim() + " " + cScale.Substring(i1*9, 9).Trim()+ " " + s).Trim();
					else
						s = (s1.Trim() + " " + s).Trim();
				}
				else
					s = s1.Trim();
				i1 ++;
			}
			if ( s.Equals("") )
				s = cDigits.Substring(0, 9);
			return s;
		}
    
	}

	public struct ReadNumberSetting
	{
		public string BeginText;
		public string PointText;
		public string EndText;
		public bool IsMultiplicationForHundred;
	}
}
