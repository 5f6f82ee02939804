/*
 * Locates whole HTML tags around a given piece of text and pulls values out of tag text by start
 * and end markers. GetTagWithAttribute and GetTagWithAttributeContent find each occurrence of the
 * text, then walk out to the enclosing '<' and '>' with GetStartCharFromPosition and
 * GetEndCharFromPosition. The walks track double quotes so that brackets inside quoted values are
 * ignored, and the Content variant starts both walks in the quoted state. The remaining helpers
 * cut values out of tag text, and StripHtml removes markup altogether.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FileListDownloader.Library
{
    public class HtmlUtil
    {
        /// <summary>
        /// The searched text is taken to sit inside a quoted attribute value, so both walks start
        /// in the quoted state. Each occurrence adds its enclosing tag, so two matches inside one
        /// tag add that tag twice, and an occurrence with no enclosing tag adds nothing.
        /// </summary>
        public static List<string> GetTagWithAttributeContent(string pageData, string attributeContent)
        {
            List<string> result = new List<string>();

            int idx = pageData.IndexOf(attributeContent, 0);

            while (idx != -1)
            {
                string tagData = GetTagInAttributeContentPosition(pageData, idx);
                if (!string.IsNullOrEmpty(tagData))
                    result.Add(tagData);


                if (idx + 1 >= pageData.Length)
                    break;

                idx = pageData.IndexOf(attributeContent, idx + 1);
            }
            return result;
        }

        /// <summary>
        /// Works like GetTagWithAttributeContent but for text outside quotes, such as an attribute
        /// name: searching for "href" in '&lt;a href="x"&gt;' returns the whole '&lt;a
        /// href="x"&gt;'.
        /// </summary>
        public static List<string> GetTagWithAttribute(string pageData, string attribute)
        {
            List<string> result = new List<string>();

            int idx = pageData.IndexOf(attribute, 0);

            while (idx != -1)
            {
                string tagData = GetTagInAttributePosition(pageData, idx);
                if (!string.IsNullOrEmpty(tagData))
                    result.Add(tagData);


                if (idx + 1 >= pageData.Length)
                    break;

                idx = pageData.IndexOf(attribute, idx + 1);
            }
            return result;
        }


        /// <summary>
        /// Returns the text between the first start marker and the next end marker, both left out,
        /// or empty if either marker is missing. Tag '&lt;a href="x.zip"&gt;' with start 'href="'
        /// and end '"' gives "x.zip".
        /// </summary>
        public static string GetTagContentFromStart(string tagData, string start, string end)
        {
            int startIndex = tagData.IndexOf(start);
            if (startIndex == -1)
                return string.Empty;

            int endIndex = tagData.IndexOf(end, startIndex + start.Length);
            if (endIndex == -1)
                return string.Empty;

            return tagData.Substring(startIndex + start.Length, endIndex - startIndex - start.Length);
        }

        /// <summary>
        /// Anchors on the first end marker and takes the last start marker before it. For '&lt;a
        /// href="x"&gt;' with start '="' and end '"&gt;', the end marker is found at 10 and the
        /// start marker at 7, and the result is "x".
        /// </summary>
        public static string GetTagContentFromEnd(string tagData, string start, string end)
        {
            int endIndex = tagData.IndexOf(end, 0);
            if (endIndex == -1)
                return string.Empty;

            string subdata = tagData.Substring(0, endIndex);
            int startIndex = subdata.LastIndexOf(start);
            if (startIndex == -1)
                return string.Empty;

            return tagData.Substring(startIndex + start.Length, endIndex - startIndex - start.Length);
        }

        /// <summary>
        /// Collects the text after every start marker up to the next end marker and stops at the
        /// first start marker without one; overlapping start markers give overlapping results.
        /// </summary>
        public static List<string> GetAttributeContentWithAttribute(string tagData, string startTag, string endTag)
        {
            List<string> result = new List<string>();

            int startIndex = tagData.IndexOf(startTag, 0);

            while (startIndex != -1)
            {
                int endIndex = tagData.IndexOf(endTag, startIndex + startTag.Length);

                if (endIndex != -1)
                    result.Add(tagData.Substring(startIndex + startTag.Length, endIndex - startIndex - startTag.Length));
                else
                    break;

                if (startIndex + 1 >= tagData.Length)
                    break;

                startIndex = tagData.IndexOf(startTag, startIndex + 1);
            }

            return result;
        }

        protected static string GetTagInAttributePosition(string pageData, int index)
        {
            if (index == -1)
                return string.Empty;

            int start = GetStartCharFromPosition(pageData, index, '<', '>', false);
            int end = GetEndCharFromPosition(pageData, index, '<', '>', false);

            if ((start != -1) && (end != -1))
                return pageData.Substring(start, end - start + 1);

            return string.Empty;
        }

        protected static string GetTagInAttributeContentPosition(string pageData, int index)
        {
            if (index == -1)
                return string.Empty;

            int start = GetStartCharFromPosition(pageData, index, '<', '>', true);
            int end = GetEndCharFromPosition(pageData, index, '<', '>', true);

            if ((start != -1) && (end != -1))
                return pageData.Substring(start, end - start + 1);

            return string.Empty;
        }

        /// <summary>
        /// Lazily removes each run from '&lt;' to the nearest '&gt;', across line breaks, then
        /// trims the result. Entities such as &amp;amp; are left as they are.
        /// </summary>
        public static string StripHtml(string html)
        {
            return Regex.Replace(html, @"<(.|\n)*?>", string.Empty).Trim();
        }

        /// <summary>
        /// Walks backwards and returns the first startCh found outside quotes, toggling the quote
        /// state at each '"'; returns -1 if there is none. count only ever drops from 1, so the
        /// first unquoted startCh ends the walk.
        /// </summary>
        protected static int GetStartCharFromPosition(string pageData, int position, char startCh, char endCh, bool insideQuote)
        {
            int index = position;
            int count = 1;

            while (index >= 0)
            {
                if ((pageData[index] == startCh) && (!insideQuote))
                {
                    count--;
                    if (count == 0)
                        return index;
                }
                else if (pageData[index] == '"')
                    insideQuote = !insideQuote;

                index--;
            }

            return -1;
        }

        /// <summary>
        /// Walks forwards keeping a nesting count: an unquoted startCh adds one, an unquoted endCh
        /// removes one, and the walk ends when the count reaches zero. For '&lt;a
        /// href="x&gt;y"&gt;' starting at the 'h', the '&gt;' inside the quotes is skipped and the
        /// final '&gt;' is returned.
        /// </summary>
        protected static int GetEndCharFromPosition(string pageData, int position, char startCh, char endCh, bool insideQuote)
        {
            int index = position;
            int count = 1;

            while (index < pageData.Length)
            {
                if ((pageData[index] == endCh) && (!insideQuote))
                {
                    count--;
                    if (count == 0)
                        return index;
                }

                if ((pageData[index] == startCh) && (!insideQuote))
                {
                    count++;
                }
                else if (pageData[index] == '"')
                    insideQuote = !insideQuote;

                index++;
            }

            return -1;
        }

    }
}
