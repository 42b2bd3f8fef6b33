// Stand-in for fo-dicom's file reading (fo-dicom is not served): reads a DICOM Part 10 file (the
// 128-byte preamble, "DICM", the file meta group in explicit VR little endian) whose data set is in
// implicit or explicit VR little endian, and keeps where each top-level element's value lies.
// Nested sequences are walked over, not kept. Other transfer syntaxes are refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FellowOakDicom
{
    /// <summary>
    /// The top-level elements of a DICOM file: tag (group &lt;&lt; 16 | element) to the place of its
    /// value in <see cref="Bytes"/>.
    /// </summary>
    internal sealed class DicomFileReader
    {
        private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
        private const uint UndefinedLength = 0xFFFFFFFF;
        private const uint Item = 0xFFFEE000;
        private const uint ItemDelimitation = 0xFFFEE00D;
        private const uint SequenceDelimitation = 0xFFFEE0DD;

        /// <summary>
        /// The VRs whose length takes four bytes (after two reserved ones) in explicit VR.
        /// </summary>
        private static readonly HashSet<string> LongVRs = new HashSet<string>
        {
            "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV"
        };

        private readonly Dictionary<uint, (int Offset, int Length)> elements = new Dictionary<uint, (int Offset, int Length)>();
        private bool explicitVR;

        private DicomFileReader(byte[] bytes)
        {
            this.Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public string TransferSyntax { get; private set; }

        /// <summary>
        /// Reads the file; throws <see cref="DicomException"/> when it is not one this reader reads.
        /// </summary>
        public static DicomFileReader Read(string file)
        {
            var bytes = File.ReadAllBytes(file);
            if (bytes.Length < 132 || Encoding.ASCII.GetString(bytes, 128, 4) != "DICM")
            {
                throw new DicomException($"Not a DICOM Part 10 file: {file}");
            }
            var reader = new DicomFileReader(bytes);
            reader.ReadMeta();
            reader.ReadDataset();
            return reader;
        }

        private void ReadMeta()
        {
            this.explicitVR = true;
            int pos = 132;
            while (pos + 8 <= this.Bytes.Length && ReadUInt16(pos) == 0x0002)
            {
                pos = this.ReadElement(pos, true);
            }
            this.TransferSyntax = this.GetString(0x00020010);
            if (this.TransferSyntax == ImplicitVRLittleEndian)
            {
                this.explicitVR = false;
            }
            else if (this.TransferSyntax == ExplicitVRLittleEndian)
            {
                this.explicitVR = true;
            }
            else
            {
                throw new DicomException($"Transfer syntax not supported: {this.TransferSyntax}");
            }
            this.metaEnd = pos;
        }

        private int metaEnd;

        private void ReadDataset()
        {
            int pos = this.metaEnd;
            while (pos + 8 <= this.Bytes.Length)
            {
                pos = this.ReadElement(pos, true);
            }
        }

        /// <summary>
        /// Reads one element at <paramref name="pos"/> and returns the position after it.
        /// </summary>
        private int ReadElement(int pos, bool keep)
        {
            uint tag = this.ReadTag(pos);
            pos += 4;
            string vr = null;
            uint length;
            if (this.explicitVR && (tag >> 16) != 0xFFFE)
            {
                vr = Encoding.ASCII.GetString(this.Bytes, pos, 2);
                if (LongVRs.Contains(vr))
                {
                    length = ReadUInt32(pos + 4);
                    pos += 8;
                }
                else
                {
                    length = (uint)ReadUInt16(pos + 2);
                    pos += 4;
                }
            }
            else
            {
                length = ReadUInt32(pos);
                pos += 4;
            }

            if (length == UndefinedLength)
            {
                if (tag == 0x7FE00010)
                {
                    throw new DicomException("Encapsulated (compressed) pixel data is not supported.");
                }
                return this.SkipSequence(pos);
            }
            if (pos + (long)length > this.Bytes.Length)
            {
                throw new DicomException($"Element ({tag >> 16:X4},{tag & 0xFFFF:X4}) runs past the end of the file.");
            }
            if (keep && vr != "SQ")
            {
                this.elements[tag] = (pos, (int)length);
            }
            return pos + (int)length;
        }

        /// <summary>
        /// Walks over the items of a sequence of undefined length; returns the position after its
        /// delimiter.
        /// </summary>
        private int SkipSequence(int pos)
        {
            while (pos + 8 <= this.Bytes.Length)
            {
                uint tag = this.ReadTag(pos);
                uint length = ReadUInt32(pos + 4);
                pos += 8;
                if (tag == SequenceDelimitation)
                {
                    return pos;
                }
                if (tag != Item)
                {
                    throw new DicomException($"Unexpected tag ({tag >> 16:X4},{tag & 0xFFFF:X4}) in a sequence.");
                }
                if (length != UndefinedLength)
                {
                    pos += (int)length;
                    continue;
                }
                // An item of undefined length ends at its delimiter.
                while (pos + 8 <= this.Bytes.Length)
                {
                    uint inner = this.ReadTag(pos);
                    if (inner == ItemDelimitation)
                    {
                        pos += 8;
                        break;
                    }
                    pos = this.ReadElement(pos, false);
                }
            }
            throw new DicomException("A sequence runs past the end of the file.");
        }

        public bool Contains(uint tag) => this.elements.ContainsKey(tag);

        /// <summary>
        /// The value of an element, or an empty span when absent.
        /// </summary>
        public ReadOnlySpan<byte> GetValue(uint tag)
        {
            return this.elements.TryGetValue(tag, out var e)
                ? new ReadOnlySpan<byte>(this.Bytes, e.Offset, e.Length)
                : ReadOnlySpan<byte>.Empty;
        }

        public (int Offset, int Length) GetPlace(uint tag)
        {
            return this.elements.TryGetValue(tag, out var e) ? e : (0, 0);
        }

        /// <summary>
        /// A text value (the first of several), without padding; null when absent.
        /// </summary>
        public string GetString(uint tag)
        {
            if (!this.elements.TryGetValue(tag, out var e))
            {
                return null;
            }
            var text = Encoding.ASCII.GetString(this.Bytes, e.Offset, e.Length).Trim(' ', '\0');
            int sep = text.IndexOf('\\');
            return (sep >= 0 ? text.Substring(0, sep) : text).Trim();
        }

        /// <summary>
        /// An US value, or <paramref name="fallback"/> when absent.
        /// </summary>
        public int GetUInt16(uint tag, int fallback)
        {
            var value = this.GetValue(tag);
            return value.Length >= 2 ? value[0] | (value[1] << 8) : fallback;
        }

        /// <summary>
        /// A DS or IS value, or <paramref name="fallback"/> when absent or unreadable.
        /// </summary>
        public double GetNumber(uint tag, double fallback)
        {
            var text = this.GetString(tag);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        private uint ReadTag(int pos) => ((uint)ReadUInt16(pos) << 16) | (uint)ReadUInt16(pos + 2);

        private int ReadUInt16(int pos) => this.Bytes[pos] | (this.Bytes[pos + 1] << 8);

        private uint ReadUInt32(int pos) => BitConverter.ToUInt32(this.Bytes, pos);
    }
}
