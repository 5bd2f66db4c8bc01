// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.IO;
using System.Text;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Reads a text file word by word, line by line. Delimiters separate words; a word that starts
    /// with a grouper runs to the same grouper and may hold delimiters. '\n' always ends a line:
    /// ReadWord returns null there until ReadToEndOfLine moves on to the next line.
    /// </summary>
    public sealed class SimpleFormatReader : IDisposable
    {
        private TextReader reader;

        public char[] Delimiters { get; set; } = { ' ', '\t', '\r', '\n' };
        public char[] Groupers { get; set; } = { '"' };

        /// <summary>Opens the file for reading; throws as File.OpenText does when it cannot.</summary>
        public void OpenFile(string path)
        {
            reader?.Dispose();
            reader = File.OpenText(path);
        }

        /// <summary>True when every character has been read.</summary>
        public bool IsEOF => reader.Peek() < 0;

        /// <summary>True when the current line has no more words.</summary>
        public bool IsEndOfLine
        {
            get
            {
                SkipDelimiters();
                int next = reader.Peek();
                return next < 0 || next == '\n';
            }
        }

        /// <summary>The next word on the current line, without groupers; null at the end of the line.</summary>
        public string ReadWord()
        {
            if (IsEndOfLine)
                return null;
            var word = new StringBuilder();
            char first = (char)reader.Peek();
            if (Array.IndexOf(Groupers, first) >= 0)
            {
                reader.Read();
                int next;
                while ((next = reader.Peek()) >= 0 && next != first && next != '\n')
                    word.Append((char)reader.Read());
                if (next == first)
                    reader.Read();
                return word.ToString();
            }
            int c;
            while ((c = reader.Peek()) >= 0 && c != '\n' && Array.IndexOf(Delimiters, (char)c) < 0)
                word.Append((char)reader.Read());
            return word.ToString();
        }

        /// <summary>Skips the rest of the current line and its '\n'; returns the skipped text, trimmed of delimiters.</summary>
        public string ReadToEndOfLine()
        {
            var rest = new StringBuilder();
            int c;
            while ((c = reader.Read()) >= 0 && c != '\n')
                rest.Append((char)c);
            return rest.ToString().Trim(Delimiters);
        }

        /// <summary>Closes the file.</summary>
        public void Dispose()
        {
            reader?.Dispose();
            reader = null;
        }

        private void SkipDelimiters()
        {
            int c;
            while ((c = reader.Peek()) >= 0 && c != '\n' && Array.IndexOf(Delimiters, (char)c) >= 0)
                reader.Read();
        }
    }
}
