using System;
using Privitix.Protocols.SMS;

namespace Privitix.Protocols.AT
{
    /// <summary>Defines a AT command.</summary>
    internal class ATCommand
    {
        // The type of the AT command.
        private ATCommandType m_type;
        // Boolean telling if we expect a response to the command.
        private bool m_boolResponseExp = true;

        /// <summary>Boolean telling if we expect a response to the command.</summary>
        internal bool ResponseExp
        {
            get
            {
                return m_boolResponseExp;
            }
            set
            {
                m_boolResponseExp = value;
            }
        }
        
        // The AT command.
        private string[] m_strCommand = null;

        /// <summary>Sets the AT command.</summary>
        internal string[] CommandString
        {
            get
            {
                return m_strCommand;
            }
            set
            {
                m_strCommand = value;
                // Assigning null throws NullReferenceException; each element has spaces removed in
                // place, changing the caller's array.
                for (int i = 0; i < m_strCommand.Length; i++)
                {
                    m_strCommand[i] = SMS.StringParser.RemoveSpaces(m_strCommand[i]);
                }              
            }
        }

        /// <summary>Sets the type of the AT command.</summary>
        internal ATCommandType Type
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }
        

        // String that contains the various trigger words that define where the reader of the response must stop reading.
        private string[] m_strsTriggerWords = null;

        /// <summary>The words that mark the end of the return from the service stream.</summary>
        internal string[] TriggerWords
        {
            get
            {
                return m_strsTriggerWords;
            }
            set
            {
                m_strsTriggerWords = value;
            }
        }

        // The time in ms after which a time out exception is thrown.
        private int m_intTimeOutTime = 0;

        /// <summary>Sets or gets the time after which a time out exception is thrown.</summary>
        internal int TimeOutTime
        {
            get
            {
                return m_intTimeOutTime;
            }
            set
            {
                m_intTimeOutTime = value;
            }
        }

        // Set to true if timeout should be enabled
        private bool m_timeOutEnabled = false;
        /// <summary>Set to true if timeout should be enabled.</summary>
        internal bool TimeOutEnabled
        {
            get
            {
                return m_timeOutEnabled;
            }
            set
            {
                m_timeOutEnabled = value;
            }
        }

        /// <summary>Creates a new instance of the ATCommand class.</summary>
        internal ATCommand()
        {
            // Defaults: a reply ends at OK or ERROR, with a 15000 ms timeout enabled and a
            // response expected.
            this.TriggerWords = new string[]{ "OK", "ERROR"};
            TimeOutTime = 15000;
            m_boolResponseExp = true;
            m_timeOutEnabled = true;
        }

        /// <summary>Compares the AT command to a string.</summary>
        /// <param name="strCmd">String to compare to.</param>
        /// <returns>Returns true if the AT command is equal to the string..</returns>
        internal bool Compare(string strCmd)
        {
            // Calls m_strCommand[0], so CommandString must be set before Compare.
            strCmd = StringParser.RemoveSpaces(strCmd);
            string[] words = StringParser.StringToWords(strCmd);
            bool equal = false;

            // True if any word matches the wildcard form of the first command string; later
            // matches do not reset it.
            for (int i = 0; i < words.Length; i++)
            {
                string strTemp = StringParser.ConvertToWildCardStr(m_strCommand[0], words[i]);
                if (strTemp == words[i])
                {
                    equal = true;
                }
            }

            return equal;
        }

        /// <summary>Compares a string with the trigger words.</summary>
        /// <param name="strsReturn">A string to compare with the trigger words.</param>
        /// <returns>Returns true if one of the trigger words match one of the words in the trigger word table.</returns>
        internal bool CheckExpectedReturn(string strsReturn)
        {
            // Returns at the first word that matches a trigger word; with no words the result is
            // false.
            string[] words = StringParser.StringToWords(strsReturn);
            bool result = false;

            for (int i = 0; i < words.Length; i++)
            {
                result = StringParser.CompareWordStr(this.TriggerWords, words[i]);
                if (result == true)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>Compares a string with the trigger words.</summary>
        /// <param name="strsReturn">String to compare with the trigger words.</param>
        /// <param name="strSent">The original sent string.</param>
        /// <returns>True if one of the trigger words match one of the words in the trigger word table and the string ends with '\r\n' or
        /// if the command type is AT+CMGR, AT+CMGW or AT+CMGS.</returns>
        internal bool CheckExpectedReturn(string strsReturn, string strSent)
        {
            // Returns false for replies shorter than 2 characters, since no line end can be
            // checked yet.
            if (strsReturn == null || strSent == null)
            {
                throw new ArgumentNullException(SMSTextMessages.ErrorNullArgument);
            }
            else if (strsReturn.Length < 2)
            {
                return false;
            }
            else
            {
                // Ready to scan when the reply ends in 0x00 or "\r\n", or always for the CMGR,
                // CMGW and CMGS types, whose replies may not end in a line break.
                bool readyToScan = (strsReturn[strsReturn.Length - 1] == 0x00 || (strsReturn[strsReturn.Length - 2] == '\r' && strsReturn[strsReturn.Length - 1] == '\n') || (this.Type == ATCommandType.ATCMGR || this.Type == ATCommandType.ATCMGW || this.Type == ATCommandType.ATCMGS));
                if (readyToScan == true)
                {
                    // The message header and body are stripped before echo removal so that text
                    // inside an SMS cannot look like a trigger word.
                    strsReturn = this.m_applySpecialRules(strsReturn);
                    // Only the first copy of the echoed command is removed.
                    int index = strsReturn.IndexOf(strSent);
                    if (index >= 0)
                    {
                        strsReturn = strsReturn.Remove(index, strSent.Length);
                    }
                    return this.CheckExpectedReturn(strsReturn);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes the header or tail info from a command.
        /// </summary>
        /// <param name="strCmd">String to remove header/tail from.</param>
        /// <returns>Returns the modified string.</returns>
        private string m_applySpecialRules(string strCmd)
        {
            //Check if command is AT+CMGR
            if (this.m_strCommand != null && this.m_strCommand[0] == "AT+CMGR")
            {
                //Remove header and trailing from SIM card read buffer if the original command is AT+CMGR
                int firstLetter = strCmd.IndexOf("\"");
                int startIndex = 0;
                if (firstLetter != -1)
                {
                    string strTemp = "";
                    firstLetter++;
                    while (firstLetter < strCmd.Length && strCmd[firstLetter] != '\"')
                    {
                        strTemp = strTemp + strCmd[firstLetter];
                        firstLetter++;
                    }
                    if (strTemp == "REC READ")
                    {
                        // Skips to the quoted field after the status, then forward three commas,
                        // then past the next quote, to the end of the header.
                        int temp = firstLetter + 3, recCommaCount = 0;
                        while (temp < strCmd.Length && strCmd[temp] != '\"')
                        {
                            temp++;
                        }
                        int recNumSubstrPos = temp;
                        while (recCommaCount < 3)
                        {
                            while (recNumSubstrPos < strCmd.Length && strCmd[recNumSubstrPos] != ',')
                            {
                                recNumSubstrPos++;
                            }
                            recNumSubstrPos++;
                            recCommaCount++;
                        }
                        int temp2 = recNumSubstrPos + 1;
                        while (temp2 < strCmd.Length && strCmd[temp2] != '\"') 
                        {
                            temp2++;
                        }
                        // The +3 moves past the closing quote and the "\r\n" after the header, to
                        // where the message body starts.
                        startIndex = temp2 + 3;
                    } 
                    else if (strTemp == "STO SENT")
                    {
                        int temp2 = firstLetter + 3;
                        while (temp2 < strCmd.Length && strCmd[temp2] != '\"')
                        {
                            temp2++;
                        }
                        startIndex = temp2 + 3;
                    }
                    else if (strTemp == "STO UNSENT")
                    {
                        int temp2 = firstLetter + 3;
                        while (temp2 < strCmd.Length && strCmd[temp2] != '\"')
                        {
                            temp2++;
                        }
                        startIndex = temp2 + 3;
                    }
                    else
                    {
                        return strCmd;
                    }

                    // The body runs from end up to the next "\r\n"; it is cut out so only the
                    // status lines remain to be scanned.
                    int end = startIndex;
                    startIndex++;
                    // Because of &&, the scan stops at either a '\r' or a character followed by
                    // '\n', not only at a full "\r\n" pair.
                    while ((startIndex + 2) < strCmd.Length && (strCmd[startIndex] != '\r' && strCmd[startIndex + 1] != '\n'))
                    {
                        startIndex++;
                    }

                    if ((startIndex + 2) < strCmd.Length && end < strCmd.Length)
                    {
                        // The body is removed only when a real "\r\n" was found there.
                        if (strCmd.Substring(startIndex, 2) == "\r\n")
                        {
                            int destEnd = startIndex - end;
                            strCmd = strCmd.Remove(end, destEnd);
                        }
                    }
                    else if (end < strCmd.Length)
                    {
                        int destEnd = strCmd.Length - end;
                        strCmd = strCmd.Remove(end, destEnd);
                    }
                }
            }

            return strCmd;
        }
    }
}
