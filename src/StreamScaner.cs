/*
 * Supplies Scaner with characters from a text file, opened with the system's default encoding, or
 * from a given StreamReader.
 */
using System.IO;
using System.Text;

namespace Stalkers_mod_glue
{
    class StreamScaner : Scaner
    {
        private readonly StreamReader reader;

        public StreamScaner(string path, string rs)
        {
            reader = new StreamReader(path, Encoding.Default);
            read_separators = rs;
        }

        public StreamScaner(StreamReader sr, string rs)
        {
            reader = sr;
            read_separators = rs;
        }

        /// <summary>
        /// The caller must call Close; Scaner does not close the reader itself.
        /// </summary>
        public void Close()
        {
            reader.Close();
        }

        protected override char ReadChar()
        {
            return (char) reader.Read();
        }

        protected override bool EndOfStream()
        {
            return reader.EndOfStream;
        }
    }
}
