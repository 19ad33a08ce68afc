// Stand-in for the NBidi library (class NBidi.NBidi) that CheckListSelector uses to show
// right-to-left names: LogicalToVisual turns a string from reading order into display order for a
// left-to-right line. A plain version of the bidirectional algorithm: runs of right-to-left
// letters (Hebrew, Arabic and the like), with the spaces, digits and marks between them, are
// reversed in place, digits inside such a run keep their own order, and brackets in a reversed
// run are mirrored; left-to-right text stays as it is.
using System.Globalization;
using System.Text;

namespace NBidi
{
    public class NBidi
    {
        public static string LogicalToVisual(string logical)
        {
            if (string.IsNullOrEmpty(logical)) return logical;
            StringBuilder visual = new StringBuilder(logical.Length);
            int i = 0;
            while (i < logical.Length)
            {
                if (!IsRtl(logical[i])) { visual.Append(logical[i++]); continue; }
                // The run goes on through neutrals and digits as long as another RTL letter follows.
                int end = i + 1, last = i;
                while (end < logical.Length && !IsLtr(logical[end]))
                {
                    if (IsRtl(logical[end])) last = end;
                    end++;
                }
                visual.Append(ReverseRun(logical.Substring(i, last - i + 1)));
                i = last + 1;
            }
            return visual.ToString();
        }

        static string ReverseRun(string run)
        {
            StringBuilder reversed = new StringBuilder(run.Length);
            for (int j = run.Length - 1; j >= 0; j--)
            {
                if (char.IsDigit(run[j]))
                {
                    int start = j;
                    while (start > 0 && (char.IsDigit(run[start - 1]) || ((run[start - 1] == '.' || run[start - 1] == ',') && start > 1 && char.IsDigit(run[start - 2])))) start--;
                    reversed.Append(run, start, j - start + 1);
                    j = start;
                }
                else reversed.Append(Mirror(run[j]));
            }
            return reversed.ToString();
        }

        static char Mirror(char c)
        {
            switch (c)
            {
                case '(': return ')'; case ')': return '(';
                case '[': return ']'; case ']': return '[';
                case '{': return '}'; case '}': return '{';
                case '<': return '>'; case '>': return '<';
                default: return c;
            }
        }

        static bool IsRtl(char c)
        {
            return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
        }

        static bool IsLtr(char c)
        {
            return char.IsLetter(c) && !IsRtl(c) || CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.LetterNumber;
        }
    }
}
