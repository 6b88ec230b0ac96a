using System;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>
    /// Reads the optional metadata of a CdfNet record: UTF-16 fields comment, method, file and line,
    /// each ended by '\0'. A missing field stays null.
    /// </summary>
    internal sealed class CommentMetadataParser
    {
        public string Comment { get; private set; }
        public string Method { get; private set; }
        public string File { get; private set; }
        public string Line { get; private set; }

        public unsafe void Parse(char* data, int numberOfCharacters)
        {
            var fields = new string[4];
            int field = 0, start = 0;
            for (int i = 0; i <= numberOfCharacters && field < fields.Length; i++)
            {
                if (i == numberOfCharacters || data[i] == '\0')
                {
                    fields[field++] = new string(data, start, i - start);
                    start = i + 1;
                }
            }
            Comment = fields[0];
            Method = fields[1];
            File = fields[2];
            Line = String.IsNullOrEmpty(fields[3]) ? null : fields[3];
        }
    }
}
