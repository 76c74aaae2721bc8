using System;
using Evretia.Sound.Filters;
using Evretia.Sound.Formats;
using Xunit;

namespace Evretia.Sound.Tests
{
    public class AgcFilterTests
    {
        [Fact]
        public void PassesTheLearningFramesThenSettlesAToneNearTheTargetLevel()
        {
            // Five learning frames of a faint square wave, then a 1 kHz tone (8 kHz samples) at
            // 0.02 of full scale RMS.
            short[] samples = new short[25 * 240];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = i < 5 * 240
                    ? (short)(i % 240 < 120 ? 10 : -10)
                    : (short)(0.02 * Int16.MaxValue * Math.Sqrt(2) * Math.Sin(2 * Math.PI * i / 8 + 0.3));
            }
            short[] result = PipelineTests.Run(new PcmSoundFormat(16), samples, new AgcFilter(0.5, -6));
            Assert.Equal(samples[..(5 * 240)], result[..(5 * 240)]);
            // The third voice frame in a row, frame 7, opens the gate: from there on each frame
            // is at the target level, with no clipping.
            double target = Math.Pow(10, -6 / 20d) * Int16.MaxValue;
            for (int frame = 7; frame < 25; frame++)
            {
                double sum = 0;
                foreach (short sample in result[(frame * 240)..((frame + 1) * 240)])
                {
                    sum += (double)sample * sample;
                    Assert.True(Math.Abs((int)sample) < Int16.MaxValue * 0.9);
                }
                Assert.InRange(Math.Sqrt(sum / 240), target * 0.95, target * 1.05);
            }
        }

        [Fact]
        public void RefusesAPositiveOutputVolume()
        {
            Assert.Throws<ArgumentException>(() => new AgcFilter(0.05, 1));
        }
    }
}
