/*
 * Extracts fragments from HTML by plain string search, without parsing. The GetTagWith methods
 * find each match, walk back to the enclosing '<' with GetStartCharFromPosition, which also reads
 * the tag name, then forward to the balancing close tag with GetEndCharFromPosition, and return
 * the whole element. The GetTagContent methods and GetAttributeContentWithAttribute return the
 * text between pairs of delimiters, and StripHtml removes markup.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FileListDownloader.Library
{
    public class TextUtil
    {
        /// <summary>
        /// The match is taken to lie inside a quoted attribute value, so the backward walk starts
        /// in quote mode and skips any '&lt;' until the opening quote has been passed. Matches
        /// whose element can't be delimited are dropped.
        /// </summary>
        static public List<string> GetTagWithAttributeContent(string pageData, string attributeContent)
        {
            List<string> replyCollection = new List<string>();
            int indexAttributeContent = pageData.IndexOf(attributeContent, 0);
    
            while (indexAttributeContent != -1)
            {
                string tagData = GetTagInAttributeContentPosition(pageData, indexAttributeContent);
                if (!string.IsNullOrEmpty(tagData))
                    replyCollection.Add(tagData);
                
                // The next search starts one character past the last match, so overlapping matches
                // are found too.
                if (indexAttributeContent + 1 >= pageData.Length)
                    break;
                indexAttributeContent = pageData.IndexOf(attributeContent, indexAttributeContent + 1);
            }
            return replyCollection;
        }

        static public List<string> GetTagWithAttribute(string pageData, string attribute)
        {
            List<string> replyCollection = new List<string>();
            int indexAttribute = pageData.IndexOf(attribute, 0);

            while (indexAttribute != -1)
            {
                string tagData = GetTagInAttributePosition(pageData, indexAttribute);
                if (!string.IsNullOrEmpty(tagData))
                    replyCollection.Add(tagData);

                if (indexAttribute + 1 >= pageData.Length)
                    break;
                indexAttribute = pageData.IndexOf(attribute, indexAttribute + 1);
            }
            return replyCollection;
        }

        /// <summary>
        /// Pairs each start with the first end after it. Example: "[a][b]" with "[" and "]" gives
        /// "a" and "b". The scan stops at the first start that has no end after it.
        /// </summary>
        static public List<string> GetTagContentFromStart(string tagData, string start, string end)
        {
            List<string> replyCollection = new List<string>();
            int indexOfStart = tagData.IndexOf(start);
            if (indexOfStart == -1)
                return replyCollection;

            int indexOfEnd = tagData.IndexOf(end, indexOfStart + start.Length);
            if (indexOfEnd == -1)
                return replyCollection;

            while (indexOfStart != -1 && indexOfEnd != -1)
            {
                string subTagString = tagData.Substring(indexOfStart + start.Length, indexOfEnd - indexOfStart - start.Length);
                replyCollection.Add(subTagString);

                if (indexOfStart == tagData.Length - 1)
                    break;
                // The search resumes one character past the previous start, not past its end, so a
                // start inside earlier content gives overlapping results.
                indexOfStart = tagData.IndexOf(start, indexOfStart + 1);
                if (indexOfStart == -1)
                    break;
                indexOfEnd = tagData.IndexOf(end, indexOfStart + start.Length);
                if (indexOfEnd == -1)
                    break;
            }
            return replyCollection;
        }
        //found end first 
        static public List<string> GetTagContentFromEnd(string tagData, string start, string end)
        {
            // Pairs each end with the nearest start before it. Example: "x<a>1</a>y<a>2</a>" with
            // "<a>" and "</a>" is cut to "x<a>1</a>y<a>2", and its last start gives "2". The rest,
            // "x<a>1</a>y", is cut at its last end to "x<a>1", giving "1". After reversal the
            // result is "1","2".
            List<string> replyCollection = new List<string>();
            int indexOfEnd = tagData.LastIndexOf(end);
            if (indexOfEnd == -1)
                return replyCollection;

            string workingTagdata = tagData.Substring(0, indexOfEnd); 

            while (indexOfEnd != -1)
            {
                //found start backward
                int indexOfStart = workingTagdata.LastIndexOf (start);
                // An end with no start before it stops the scan, so any pairs before it are not
                // returned.
                if (indexOfStart == -1)
                    break;

                //found tag data
                string subtagData = workingTagdata.Substring(indexOfStart + start.Length);
                replyCollection.Add(subtagData);

                //remove found data and start searching next tag
                workingTagdata = workingTagdata.Substring(0, indexOfStart);
                indexOfEnd = workingTagdata.LastIndexOf(end);
                if (indexOfEnd != -1)
                    workingTagdata = workingTagdata.Substring(0, indexOfEnd);
            }

            //reverse list order, because we're found the tag order by reverse
            List<string> returnReplyCollection = new List<string>();
            for (int i = replyCollection.Count - 1; i >= 0; i--)
            {
                returnReplyCollection.Add(replyCollection[i]);
            }

            return returnReplyCollection;
        }


        /// <summary>
        /// Same pairing as GetTagContentFromStart, except that a start with no later end ends the
        /// scan at once.
        /// </summary>
        static public List<string> GetAttributeContentWithAttribute(string tagData, string startTag, string endTag)
        {
            List<string> replyCollection = new List<string>();
            int indexStartTag = tagData.IndexOf(startTag, 0);
            while (indexStartTag != -1)
            {
                int indexEndTag = tagData.IndexOf(endTag, indexStartTag + startTag.Length);
                if (indexEndTag != -1)
                    replyCollection.Add(tagData.Substring(indexStartTag + startTag.Length, indexEndTag - indexStartTag - startTag.Length));
                else
                    break;

                if (indexStartTag + 1 >= tagData.Length)
                    break;
                indexStartTag = tagData.IndexOf(startTag, indexStartTag + 1);
            }
            return replyCollection;
        }



        /// <summary>
        /// Returns the span from the element's '&lt;' to the '&gt;' of its balancing close tag, or
        /// empty when either end isn't found.
        /// </summary>
        static protected string GetTagInAttributePosition(string pageData, int indexofAttribute)
        {
            if (indexofAttribute == -1)
                return string.Empty;

            string endTagName;
            int indexOfStart = GetStartCharFromPosition(pageData, indexofAttribute, '<', false, out endTagName);
            if (indexOfStart == -1)
                return string.Empty;
            
            int indexOfEnd = GetEndCharFromPosition(pageData, indexOfStart, endTagName);
            if (indexOfStart != -1 && indexOfEnd != -1)
                return pageData.Substring(indexOfStart, indexOfEnd - indexOfStart + 1);
            
            return string.Empty;
        }

        static protected string GetTagInAttributeContentPosition(string pageData, int indexofAttribute)
        {
            if (indexofAttribute == -1)
                return string.Empty;

            string endTagName;
            int indexOfStart = GetStartCharFromPosition(pageData, indexofAttribute, '<', true, out endTagName);
            if (indexOfStart == -1)
                return string.Empty;

            int indexOfEnd = GetEndCharFromPosition(pageData, indexOfStart, endTagName);
            if (indexOfStart != -1 && indexOfEnd != -1)
                return pageData.Substring(indexOfStart, indexOfEnd - indexOfStart + 1);

            return string.Empty;
        }

        /// <summary>
        /// Removes each '&lt;...&gt;' span, matching the shortest span and crossing newlines, then
        /// trims: "&lt;b&gt;Hi&lt;/b&gt; there " gives "Hi there".
        /// </summary>
        static public string StripHtml(string html)
        {
            return Regex.Replace(html, @"<(.|\n)*?>", string.Empty).Trim();
        }

        /// <summary>
        /// Walks backward from position, flipping insideQuote at each '"', and returns the first
        /// startCh found outside quotes, or -1. Because counter starts at 1, that first match ends
        /// the walk. tagName is the text after it up to the first space or the end of the data,
        /// e.g. "div" for '&lt;div class="x"&gt;'.
        /// </summary>
        static protected int GetStartCharFromPosition(string pageData, int position, char startCh, bool insideQuote, out string tagName)
        {
            tagName = string.Empty;
            int index = 0;
            int counter = 1;
            for (index = position; index >= 0; index--)
            {
                if (pageData[index] == startCh && !insideQuote)
                {
                    counter--;
                    if (counter == 0)
                    {
                        tagName = string.Empty;
                        for (int i = index+1; i < pageData.Length; i++)
                        {
                            if (pageData[i] != ' ')
                                tagName += pageData[i];
                            else
                                break;
                        }
                        return index;
                    }
                }
                else
                {
                    if (pageData[index] == '"')
                        insideQuote = !insideQuote;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the '&gt;' of the close tag that balances the element opened at
        /// indexofStart, or -1. "&lt;/" plus the name plus "&gt;" is tagName.Length+3 characters,
        /// so index is moved to that tag's last character.
        /// </summary>
        static protected int GetEndCharFromPosition(string pageData, int indexofStart, string tagName)
        {
            int index = pageData.IndexOf("</" + tagName + ">", indexofStart);
            if (index == -1)
                return -1;
            index = index + (tagName.Length+3) - 1;

            int indexOfPiece = indexofStart;
            // Tags of this name still open: each piece up to a closing tag adds its opening tags
            // and closes one.
            int open = 0;
            while (true)
            {
                string workingData = pageData.Substring(indexOfPiece, index - indexOfPiece + 1);
                string[] arr = workingData.Split(new string[] { "<" + tagName }, StringSplitOptions.None);
                int count = 0;
                if (arr != null) count = arr.Length;

                // Splitting on "<name" gives one more part than there are openings. Example
                // "<div><div></div></div>": the first piece "<div><div></div>" splits into 3 and
                // open becomes 1; the next piece "</div>" splits into 1, open becomes 0, and the
                // outer close is returned.
                open += count - 2;
                if (open == 0)
                    return index;

                indexOfPiece = index + 1;
                // At the end of the data, the last close found is returned even if open isn't
                // zero.
                if (index + 1 >= pageData.Length)
                    return index;
                // The search resumes at the previous '>', which can't start another close tag, so
                // the next close is found.
                index = pageData.IndexOf("</" + tagName + ">", index);
                if (index == -1)
                    return -1;
                index = index + (tagName.Length + 3) - 1;

            }
        }
    }
}
