/*
 * Splits text into lines on '\n' or '\r' and each line into space-separated tokens, yielding one
 * list of StringBuilders per non-empty line. The same list and the first ten builders are reused
 * for every line: the list is cleared and its first builder emptied as soon as the enumerator
 * resumes, so a consumer must read or copy each yielded list before asking for the next one. Runs
 * of spaces collapse, and blank lines, including the empty line between "\r\n", are skipped.
 */
using System.Collections.Generic;
using System.Text;

namespace Core.Utils.ModelImport
{
    public static class StringBuilderParser
    {
        /// <summary>
        /// Size of the pool of reused builders and initial list capacity; tokens past the tenth get
        /// a fresh builder each time.
        /// </summary>
        private const int count = 10;
        /// <summary>
        /// Only the initial capacity of each builder, not a limit on token length.
        /// </summary>
        private const int maxLength = 30;

        public static IEnumerable<List<StringBuilder>> Parse(StringBuilder data)
        {
            var result = new List<StringBuilder>(count);
            var stringBuilders = new StringBuilder[count];
            for (var j = 0; j < stringBuilders.Length; j++)
                stringBuilders[j] = new StringBuilder(maxLength);

            var currentLineIndex = 0;
            result.Add(stringBuilders[currentLineIndex]);

            // Runs one step past the end so that a last line without a trailing newline is still
            // flushed.
            for (var i = 0; i <= data.Length; i++)
            {
                if (i == data.Length || data[i] == '\n' || data[i] == '\r')
                {
                    // Skips empty lines: nothing was appended and no space moved on to a second
                    // token.
                    if (currentLineIndex != 0 || result[0].Length != 0)
                    {
                        // A trailing space opens an empty token; it is dropped here, so "v 1 2 "
                        // yields three tokens.
                        if (result[result.Count - 1].Length == 0) result.Remove(result[result.Count - 1]);
                        yield return result;
                    }

                    result.Clear();
                    currentLineIndex = 0;
                    stringBuilders[currentLineIndex].Clear();
                    result.Add(stringBuilders[currentLineIndex]);
                    continue;
                }

                if (data[i] == ' ')
                {
                    // Moves to a new token only when the current one has text, so leading and
                    // repeated spaces add no empty tokens.
                    if (result[currentLineIndex].Length != 0)
                    {
                        currentLineIndex++;
                        if (currentLineIndex < count)
                        {
                            stringBuilders[currentLineIndex].Clear();
                            result.Add(stringBuilders[currentLineIndex]);
                        }
                        else result.Add(new StringBuilder(maxLength));
                    }

                    continue;
                }

                result[currentLineIndex].Append(data[i]);
            }
        }
    }
}
