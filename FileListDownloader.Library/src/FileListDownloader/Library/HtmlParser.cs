/*
 * Extracts pieces of one HTML page held in _Data by plain text search for start and end markers,
 * not by parsing the markup. GetTagPosition and GetTagPositionFromBehind find the n-th marker
 * going forwards or backwards. The two GetInsideLiningTag methods pair each start or end marker
 * with such a match and collect the text between them, up to maxlimit results.
 */
using System;
using System.Collections.Generic;

namespace FileListDownloader.Library
{
    public class HtmlParser
    {
        protected string _Data;

        public HtmlParser(string _data)
        {
            _Data = _data;
        }

        /// <summary>
        /// For each start marker, matched without regard to case, this collects the text after it
        /// up to the endLoop-th following end marker, leaving out both markers. With data
        /// "&lt;b&gt;x&lt;/b&gt;y&lt;/b&gt;", start "&lt;b&gt;" and end "&lt;/b&gt;", endLoop 0
        /// gives "x" and endLoop 2 gives "x&lt;/b&gt;y". It stops at the first start marker that
        /// has no end marker. The next search starts at idx + 1, so results can overlap. A maxlimit
        /// of 1 or less still returns one item.
        /// </summary>
        public IList<string> GetInsideLiningTag(string startTag, string endTag, int endLoop, int maxlimit)
        {
            int idx = _Data.IndexOf(startTag, StringComparison.CurrentCultureIgnoreCase);
            IList<string> rt = new List<string>();

            int iterate = 0;
            while (idx >= 0)
            {
                int endidx = GetTagPosition(idx + startTag.Length, endTag, endLoop);
                if ((endidx >= 0) && (endidx >= idx))
                {
                    string str = _Data.Substring(idx + startTag.Length, endidx - ( idx+ startTag.Length));
                    rt.Add(str);
                    iterate++;
                    if (iterate >= maxlimit)
                        break;
                }
                else
                    break;

                if (idx + 1 == _Data.Length)
                    break;

                if (idx + startTag.Length > _Data.Length)
                    break;

                idx = _Data.IndexOf(startTag, idx + 1, StringComparison.CurrentCultureIgnoreCase);
            }

            return rt;
        }

        /// <summary>
        /// Works back from each end marker: the text before it is searched backwards, skipping
        /// startLoop matches. The piece kept includes the start marker but not the end marker. With
        /// "&lt;a&gt;1&lt;a&gt;2&lt;/a&gt;", startLoop 0 gives "&lt;a&gt;2" and startLoop 1 gives
        /// "&lt;a&gt;1&lt;a&gt;2". The backward search is case-sensitive, while the end marker
        /// search ignores case.
        /// </summary>
        public IList<string> GetInsideLiningTagFromBehind(string startTag, string endTag, int startLoop, int maxlimit)
        {
            int idx = _Data.IndexOf(endTag, StringComparison.CurrentCultureIgnoreCase);
            IList<string> rt = new List<string>();

            int iterate = 0;
            while (idx >= 0)
            {
                string s = _Data.Substring(0, idx);

                HtmlParser h = new HtmlParser(s);
                int startidx = h.GetTagPositionFromBehind(startTag, startLoop);

                if ((startidx >= 0) && (idx >= startidx))
                {
                    string str = _Data.Substring(startidx, idx - startidx);
                    rt.Add(str);
                    iterate++;
                    if (iterate >= maxlimit)
                        break;
                }
                else
                    break;

                idx = _Data.IndexOf(endTag, idx + 1, StringComparison.CurrentCultureIgnoreCase);
            }

            return rt;
        }

        /// <summary>
        /// Loop values 0 and 1 both return the first match at or after start; a larger loop returns
        /// the loop-th match, with each search beginning one character after the last match.
        /// Returns -1 as soon as a match is missing.
        /// </summary>
        public int GetTagPosition(int start, string endTag, int loop)
        {
            if (loop == 0)
                return _Data.IndexOf(endTag, start, StringComparison.CurrentCultureIgnoreCase);

            int found = -1;
            
            while (loop > 0)
            {
                found = _Data.IndexOf(endTag, start, StringComparison.CurrentCultureIgnoreCase);
                if (found < 0)
                    return found;

                start = found + 1;
                loop--;
            }

            return found;
        }

        /// <summary>
        /// Scans backwards one character at a time with a case-sensitive exact match. Loop 0
        /// returns the last occurrence, 1 the one before it, and so on; the result is -1 if there
        /// are not enough matches.
        /// </summary>
        public int GetTagPositionFromBehind(string endTag, int loop)
        {
            int idx = _Data.Length - 1;

            while (idx >= 0)
            {
                // Skips positions where endTag would run past the end of the data.
                if (idx + endTag.Length - 1 >= _Data.Length)
                {
                }
                else if (_Data.Substring(idx, endTag.Length) == endTag)
                {
                    if (loop <= 0)
                    {
                        return idx;
                    }

                    loop--;
               }

                idx--;
            }

            return -1;
        }

        public string GetTagFromBehind(string endTag, int loop)
        {
            int idx = GetTagPositionFromBehind(endTag, loop);

            if (idx <= -1)
                return string.Empty;

            // Returns the text from the match to the end of the data with the marker included, or
            // empty when nothing is found.
            return _Data.Substring(idx);
        }
    }
}
