/*
 * Static helpers for the SMS layer that test for substrings, remove a first match, trim trailing
 * line breaks, ensure a CRLF ending, strip spaces, build a string from a pattern with 'n' and '*'
 * wildcards, split on ',' and '=', and narrow chars to bytes. The four helpers that check for null
 * throw ArgumentNullException with a shared message, while the rest assume non-null input. No
 * state is kept between calls.
 */
using System;
using System.Collections;
using Privitix.Protocols.AT;

namespace Privitix.Protocols.SMS
{
  internal class StringParser
	{
		public StringParser()
		{
		}
		// contains
		internal static bool SubstringInString(string source, string subString)
		{
			if((subString != null)&&(source != null))
			{
			  int index = source.IndexOf(subString);
			  // An empty subString makes IndexOf return 0, so the explicit length checks are what
			  // make empty arguments report false.
			  if(((index == -1)||(source.Length == 0))||(subString.Length == 0))
				  return false;
			  return true;
			}
			else 
				throw new ArgumentNullException(SMSTextMessages.ErrorNullArgument);
		}

		// removeFromString 
		internal static string RemoveFromString(string sourceString, string removeString)
		{
			if((removeString != null)&&(sourceString != null))
			{
			  // Only the first occurrence is removed, so "OKOK" minus "OK" gives "OK".
			  int index = sourceString.IndexOf(removeString);
			  if(index >= 0)
			  {
				  int length = removeString.Length;
				  if(removeString.Length > (sourceString.Length - index))
				    length = sourceString.Length-index;
				  sourceString = sourceString.Remove(index,length);
			  }
  		}
			else 
				throw new ArgumentNullException(SMSTextMessages.ErrorNullArgument);
		  return sourceString;
		}

		// RemoveEndCNCR
		internal static string RemoveEndCNCR(string source)
		{
			if(source != null)
			{
				if(source.Length > 0)
					while((source[source.Length-1] == '\n')||(source[source.Length-1] == '\r'))
					{
						source = source.Remove(source.Length-1,1);
						// Stops once every character was a line break, so "\r\n" becomes ""
						// without indexing an empty string.
						if(source.Length == 0)
							break;
					}
			}
			else 
				throw new ArgumentNullException(SMSTextMessages.ErrorNullArgument);
			return source;
		}

	// AddEnd
		internal static String AddEnd(String noEndString)
		{
			if(noEndString == null)
			  throw new ArgumentNullException(SMSTextMessages.ErrorNullArgument);
			// Leading '\0' characters are trimmed before the length is taken.
			noEndString = noEndString.TrimStart(new char[]{'\0'});
  		int length = noEndString.Length;

			// Only strings longer than two are inspected: "ab\r" gets "\n" appended, "ab\r\n" is
			// returned unchanged, and "\r\n" itself becomes "\r\n\r\n".
			if(length > 2)	
				if ((noEndString[length-2] == '\r')&&(length > 2))
					if(noEndString[length-1] == '\n')
						return noEndString;
					else
						return noEndString + '\n';
				else
					return noEndString + "\r\n";
			else 
				return noEndString + "\r\n";
		}
		// RemoveSpaces
		internal static string RemoveSpaces(string strWithSpaces)
		{
			string newStr = "";
			for(int i=0; i<strWithSpaces.Length; i++)
			{
				if(strWithSpaces[i] != ' ')
					newStr = newStr + strWithSpaces[i];
			}
			return newStr;
		}

		// ConvertToWildCardStr
		internal static String ConvertToWildCardStr(String strWithWildCard, String strCompare)
		{
			String newString = "";
			int difference = strCompare.Length - strWithWildCard.Length;
			// A pattern ending in '*' and shorter than strCompare drops the '*' and repeats its
			// previous character, so "nn*" becomes "nnnnnn" for "12a45", which then yields "1245".
			if((difference > 0)&&(strWithWildCard[strWithWildCard.Length-1] == '*'))
			{
				strWithWildCard = strWithWildCard.Remove(strWithWildCard.Length-1,1);
				char LastCharacter = strWithWildCard[strWithWildCard.Length-1];
				for(int i=strWithWildCard.Length-1;i<strCompare.Length;i++)
					strWithWildCard = strWithWildCard + LastCharacter;
			}

			for(int i=0; i<strCompare.Length; i++)
			{
				if(i < strWithWildCard.Length)
				{
				  // 'n' keeps the character only if it is a digit (48 to 57) or '+', '*' keeps any
				  // character, and any other pattern character replaces it.
				  if(strWithWildCard[i] == 'n')
					{
						int num = strCompare[i];
						if(((num >= 48)&&(num <= 57))||(num == '+'))
							newString = newString + strCompare[i];
					}
					else if(strWithWildCard[i] == '*')
						newString = newString + strCompare[i];
   				else
						newString = newString + strWithWildCard[i];
  			}
			}
			// Literal pattern characters past the end of strCompare are appended until the first
			// 'n' or '*'.
			for(int j= strCompare.Length; j<strWithWildCard.Length;j++)
				if((strWithWildCard[j] == 'n')||(strWithWildCard[j] == '*'))
					break;
				else
				  newString = newString + strWithWildCard[j];
			return  newString;
		}
		// CompareWordStr
		internal static bool CompareWordStr(string[] strs, String compareStr)
		{
			for(int i = 0;i<strs.Length;i++)
			{
				// Returns true as soon as any entry occurs anywhere in compareStr.
				int index = compareStr.IndexOf(strs[i]);
				if(index != -1)
					return true;
			}
			return false;
		}

		// StringToWords
		internal static string[] StringToWords(String str)
		{
			ArrayList strs = new ArrayList();
			string word = "";
			for(int i=0;i<str.Length;i++)
			{
				// Separators are dropped and empty words skipped, so "a,,b=c" gives a, b and c.
				while((i<str.Length)&&((str[i] != ',')&&(str[i] != '=')))
				{
					word = word + str[i];
					i++;
				}
				if(word.Length > 0)
					strs.Add(word);
				word = "";
			}
			return (String[])strs.ToArray(typeof(String));
		}
		internal static Byte[] StringToByte(String str)
		{
			char[] ch = str.ToCharArray();
			Byte[] byteBuffer = new Byte[ch.Length];
			for(int i=0;i<ch.Length;i++)
				byteBuffer[i] = (Byte)ch[i];
			return byteBuffer;
		}

	}	
}
