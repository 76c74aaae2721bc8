/*
 * Pushes 16-bit samples through a SoundFilterPipeline into a memory stream and reads them back as
 * shorts, checking that DC removal then AGC yields the offset-free shape, that Start refuses a
 * format a filter cannot take, and that both filters reject 8-bit samples.
 */
using System;
using System.IO;
using Evretia.Sound.Filters;
using Evretia.Sound.Formats;
using Xunit;

namespace Evretia.Sound.Tests
{
    public class PipelineTests
    {
        /// <summary>
        /// A format that is not PcmSoundFormat, so a filter that names a required input format type
        /// fails the check in Start.
        /// </summary>
        private class OtherFormat : ISoundFormat
        {
            public string FormatClassName { get { return "Other"; } }
            public string Description { get { return "Other"; } }
        }

        internal static short[] Run(ISoundFormat format, short[] samples, params SoundFilter[] filters)
        {
            MemoryStream output = new MemoryStream();
            SoundFilterPipeline pipeline = new SoundFilterPipeline(format, output);
            foreach (SoundFilter filter in filters)
            {
                pipeline.Filters.Add(filter);
            }
            pipeline.Start();
            // BinaryWriter writes each short as two little-endian bytes, the layout BlockCopy
            // reads back below.
            BinaryWriter writer = new BinaryWriter(pipeline.Input);
            foreach (short sample in samples)
            {
                writer.Write(sample);
            }
            // Stop must come before reading the output, since buffering filters only write when
            // streaming stops.
            pipeline.Stop();
            // Two bytes per sample; an odd trailing byte would be dropped by the division.
            short[] result = new short[output.Length / 2];
            Buffer.BlockCopy(output.ToArray(), 0, result, 0, (int)output.Length);
            return result;
        }

        [Fact]
        public void DcRemovalThenAgcRemovesTheOffsetAndKeepsTheShape()
        {
            // Fewer samples than the AGC's learning frames, so it hands the DC removal's output on.
            short[] shape = { 2000, 500, -2000, -500 };
            short[] samples = new short[400];
            for (int i = 0; i < samples.Length; i++)
            {
                // The shape sums to zero over each four samples, so the mean is the added 1000;
                // the result should be the shape alone, e.g. 3000 becomes 2000.
                samples[i] = (short)(1000 + shape[i % 4]);
            }
            short[] result = Run(new PcmSoundFormat(16), samples, new DcRemovalFilter(), new AgcFilter(0.05, -3));
            Assert.Equal(samples.Length, result.Length);
            for (int i = 0; i < samples.Length; i++)
            {
                Assert.Equal(shape[i % 4], result[i]);
            }
        }

        [Fact]
        public void StartRefusesAFilterWhoseRequiredFormatDoesNotFit()
        {
            SoundFilterPipeline pipeline = new SoundFilterPipeline(new OtherFormat(), new MemoryStream());
            pipeline.Filters.Add(new DcRemovalFilter());
            Assert.Throws<ArgumentException>(() => pipeline.Start());
        }

        [Fact]
        public void FiltersRefuseSamplesOtherThan16Bits()
        {
            foreach (SoundFilter filter in new SoundFilter[] { new DcRemovalFilter(), new AgcFilter(0.05, -3) })
            {
                // Run should throw with this exact message once an 8-bit format reaches either
                // filter.
                ArgumentException thrown = Assert.Throws<ArgumentException>(() => Run(new PcmSoundFormat(8), new short[] { 1, 2 }, filter));
                Assert.Equal("Unsupported bits per sample: 8.", thrown.Message);
            }
        }
    }
}
