/*
 * Prepares text for printing. BreakLine wraps words to a pixel width measured through a Graphics
 * object, and SimpleEscapeText flattens accents and escapes characters for printer command
 * strings. The two methods share no state.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace ERP_PrinterCommom.Services
{
    public static class UtilsService
    {
        /// <summary>
        /// Quebra o texto em linhas que cabem na largura informada, medidas na fonte informada.
        /// Soma lineHeight em height para cada quebra de linha adicionada.
        /// </summary>
        public static string BreakLine(Graphics graphics, string text, Font font, int width, int lineHeight, ref int height)
        {
            // Null or empty text comes back unchanged, and height is not touched.
            if (string.IsNullOrEmpty(text))
                return text;

            var lines = new List<string>();
            var line = string.Empty;

            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                // Greedy fill: a word joins the line while the measured width stays at or below
                // width, so a line exactly width pixels wide still fits.
                if (graphics.MeasureString(candidate, font).Width <= width)
                {
                    line = candidate;
                    continue;
                }

                // Skipping an empty line keeps an over-wide first word from producing a blank line
                // before it.
                if (line.Length > 0)
                    lines.Add(line);

                line = word;
                // A word wider than width is cut into pieces, each the longest prefix that fits. A
                // one-character piece is kept even when it is too wide, so the loop always ends.
                // The last piece stays open for the following words.
                while (line.Length > 1 && graphics.MeasureString(line, font).Width > width)
                {
                    var cut = line.Length - 1;
                    while (cut > 1 && graphics.MeasureString(line.Substring(0, cut), font).Width > width)
                        cut--;

                    lines.Add(line.Substring(0, cut));
                    line = line.Substring(cut);
                }
            }

            lines.Add(line);
            // The first line is taken as already counted. For example, three resulting lines add 2
            // × lineHeight.
            height += (lines.Count - 1) * lineHeight;

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Remove acentos e escapa aspas duplas e barras invertidas para os comandos PPLA e PPLB.
        /// </summary>
        public static string SimpleEscapeText(string text)
        {
            if (text == null)
                return string.Empty;

            var builder = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                // FormD splits letters such as 'ç' or 'ã' into a base letter plus a combining
                // mark. Dropping the marks turns "AÇÃO" into "ACAO".
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;

                // A quote or backslash gets a leading backslash: a"b becomes a\"b.
                if (c == '"' || c == '\\')
                    builder.Append('\\');

                builder.Append(c);
            }

            return builder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
