/*
 * Reads an ISO-8859-2 SWDE text file line by line. Each relevant line is trimmed, spaces around
 * commas are removed, and the result is kept in LastLine, which is shared by the sections and
 * records built on this object. MoveFirst opens the reader and must come before any NextLine call.
 * Every line read also goes into a static ring buffer used for error reports, and the text before
 * the first line starting with "SO" is collected. The static Compress and Decompress helpers gzip
 * a string into Base64 with a 4-byte length prefix and reverse it.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace SwdeFileModule
{
    public class SwdeFile
    {
        public const int SIZE = 30;
        /// <summary>
        /// The recent-line buffer and its counters are static, so all instances share them.
        /// </summary>
        public static string[] LastError = new string[SIZE];
        public static int cycle = 0;
        public static int LineNo = 0;
        public static FileInfo fInfo;
        public string LastLine{
              get{
                 return last_line;
              }
              set{
                // Stored values are trimmed; a null value throws here.
                last_line = value.Trim();
               }
                  
              }
        public static string s;
        private string fileName;
        private Section currentValue;
        private TextReader handle;
        private DelimiterClass delimiter;
        private string last_line;
        private SwdeTablePatterns tablePatterns;

        public SwdeFile(string _fileName, DelimiterClass delimiterClass)
        {
            fInfo = new FileInfo(_fileName);
            this.fileName = _fileName;
            delimiter = delimiterClass;
        }

        public TextReader Handle
        {
            get{return handle;}
        }

        string untilSo = "";
        public string GetUntilSO()
        {
            return untilSo;
        }

        bool isSO = false;
        public void MoveFirst()
        {
            // Closes any earlier reader so that MoveFirst restarts from the top of the file;
            // file-beginning lines are skipped along with irrelevant ones.
            if (handle != null) handle.Close();
            handle=new StreamReader(fileName,Encoding.GetEncoding("ISO-8859-2"));
            do
            {
                NextLine();             
            } while (delimiter.IsIrrelevantLine(LastLine)||delimiter.IsFileBeginning(LastLine));
            currentValue = new Section(this);
        }

        public void MoveNext()
        {
            if (!Eof())
            {
                do
                {
                    NextLine();                 
                }
                while (delimiter.IsIrrelevantLine(LastLine));
            }
            currentValue = new Section(this);
        }

        public bool Eof()
        {
            if (delimiter.IsFileEnd(LastLine))
            {
                return true;
            }
            return false;
        }

        public Section CurrentSection
        {
            // Ignores currentValue and asks SectionDictator for the section on every access.
            get { return SectionDictator.GetSpecialSection(this); }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public static string GetError()
        {
            // Concatenates all SIZE slots in slot order, each preceded by CRLF; empty slots add
            // only the CRLF.
            string ret = "";
            foreach (string st in LastError)
                ret+= "\r\n"+ st;
            return ret;
        }

        public string NextLine()
        {
            do
            {
                LineNo++;
                // At end of file ReadLine returns null and Replace throws, so NextLine must not be
                // called past the end.
                LastLine = handle.ReadLine().Replace(", ", ",").Replace(" ,", ",");
                // Once a line longer than two characters begins with "SO", isSO stays true and
                // untilSo stops growing; that line itself is not appended.
                if (LastLine.Length > 2)
                    if (LastLine[0] == 'S' && LastLine[1] == 'O')
                        isSO = true;
                if (!isSO)
                        untilSo += LastLine + "\r\n";
                // Writes into the slot given by cycle modulo SIZE, and cycle is reset to 0 after
                // it exceeds SIZE.
                LastError[cycle++ % SIZE] = LastLine;
                if (cycle > SIZE)
                    cycle = 0;
            } while (delimiter.IsIrrelevantLine(LastLine));
            // The line is also stored in the static s.
            return s = LastLine;
        }

        public DelimiterClass Delimiter { get { return delimiter; } }
        public SwdeTablePatterns MSwdeTablePatterns { get { return tablePatterns; } set { tablePatterns = value; } }
        /// <summary>
        /// The UTF-8 bytes are gzipped and prefixed with their uncompressed length as 4
        /// BitConverter bytes, then Base64-encoded; for "abc" the prefix encodes 3.
        /// </summary>
        public static string Compress(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // The stream is left open because disposing the gzip stream flushes its last block,
            // and the memory stream is read afterwards.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }
           
            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            var gZipBuffer = new byte[compressedData.Length + 4];
            Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
         }

        public static string Decompress(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                // The length prefix sizes the output buffer, and reading continues until the
                // buffer is full or the gzip stream ends.
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];

                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    int offset = 0;
                    int read;
                    while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                        offset += read;
                }

                return Encoding.UTF8.GetString(buffer);
            }
          } 
    }
}
