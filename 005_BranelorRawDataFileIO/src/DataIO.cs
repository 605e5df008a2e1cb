/*
 * Abstract base that gathers the format constants shared by its subclasses: file version,
 * key/value delimiter, line ending, standard field widths and comment limits, plus a settable
 * magic string.
 */
using System;



namespace Branelor.RawDataFileIO
{
    public abstract class DataIO
    {
        // Version of the file.
        protected const int    fileVersion = 14;

        protected const char   delimiter = '=';

        protected const string eol = "\r\n";

        // Default field size.
        protected const int    field20  = 20;
        protected const int    field50  = 50;
        protected const int    field100 = 100;
        protected const int    field200 = 200;

        protected const int    fieldCommentSize = 1100;

        /// <summary>
        /// Sentinel for a missing position; a negative value cannot match a real stream offset.
        /// </summary>
        public const   long    InvalideFilePos = -1;

        private string m_magic;

        public string Magic
        {
            set { m_magic = value; }
            get { return m_magic; }
        }

        /// <summary>
        /// Instance view of CommentSize, so callers get the 1000-character limit through an object.
        /// </summary>
        public int MaxCommentSize
        {
            get { return CommentSize; }
        }

        /// <summary>
        /// The longest comment a file keeps.
        /// </summary>
        public const int CommentSize = 1000;
    }
}
