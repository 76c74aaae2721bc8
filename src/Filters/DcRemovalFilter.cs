using System;
using System.IO;
using Evretia.Sound.Formats;

namespace Evretia.Sound.Filters
{
    /// <summary>
    /// Removes static (pressure) component from signal
    /// to make it zero-centered
    /// </summary>
    internal class DcRemovalFilter : BufferFilter
    {
        public override Type RequiredInputFormatType
        {
            get { return typeof(PcmSoundFormat); }
        }

        public override Formats.ISoundFormat OutputFormat
        {
            get { return InputFormat; }
        }

        protected override void RewriteData(BinaryReader input, BinaryWriter output)
        {
            PcmSoundFormat format = (PcmSoundFormat)InputFormat;
            if (format.BitsPerSample == 16)
            {
                RemoveDc16(input, output);
            }
            else
            {
                throw new ArgumentException("Unsupported bits per sample: " + format.BitsPerSample + ".");
            }
        }

        private static void RemoveDc16(BinaryReader input, BinaryWriter output)
        {
            // Reads the whole stream twice, so the input must be seekable and must start at
            // position 0.
            long length = input.BaseStream.Length/2;
            if(length==0)
            {
                return;
            }
            long i = 0;
            double average = 0;
            // Do the work
            while(i++<length)
            {
                average += input.ReadInt16();
            }
            // Averaging in double avoids the overflow a 16-bit sum would hit, and the division
            // happens only after the zero-length check above.
            average/=length;
            // The second pass starts from the beginning of the stream, not from the position the
            // input had on entry.
            input.BaseStream.Seek(0, SeekOrigin.Begin);
            i=0;
            while(i++<length)
            {
                // Subtracting the mean can exceed the Int16 range, so the result is clamped to it
                // before the cast, which truncates toward zero.
                output.Write((Int16)Math.Clamp(input.ReadInt16()-average, Int16.MinValue, Int16.MaxValue));
            }
        }
    }

}
