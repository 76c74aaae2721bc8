/*
 * Applies automatic gain control to 16-bit PCM audio, amplifying only the stretches that a voice
 * activity detector judges to be speech. The input is cut into frames of up to 240 samples. Each
 * frame is first measured for zero crossings and RMS level, with the stream rewound after each
 * measurement, and is then either copied unchanged or scaled. The detector state and the running
 * silence and voice levels persist across frames on one instance. The first five frames only learn
 * the silence level, and after that the gate opens and closes with hysteresis.
 */
using System;
using System.IO;
using Evretia.Sound.Formats;

namespace Evretia.Sound.Filters
{
    /// <summary>
    /// Implements automatic gain control algorithm with
    /// Voice Activity Detector.
    /// </summary>
    internal class AgcFilter : BufferFilter
    {
        /// <summary>
        /// Target peak voice level in dB relative to full scale; the constructor rejects positive
        /// values.
        /// </summary>
        private double _outputVolumeDb = -3; // dB

        /// <summary>
        /// Smoothing weight for the running levels: with 0.05, each new frame contributes 5% and
        /// the old level keeps 95%.
        /// </summary>
        private double _vadAlpha = 0.05;
        private const int VadBufferSize = 240;
        /// <summary>
        /// Number of consecutive voice frames needed to open the gate; each non-voice frame resets
        /// the count.
        /// </summary>
        private const int VadBuffersToOpen = 3;
        private const int VadBuffersToClose = 5;
        private const int VadBuffersToLearn = 5;
        private int _voiceZCR = 0; // Zero crossing rate
        private int _silenceZCR = 0;
        /// <summary>
        /// A voice level of zero means the gate has never opened, and IsVoice relies on that.
        /// </summary>
        private double _voiceLTE = 0;
        private double _silenceLTE = 0;

        /// <summary>
        /// Counters of frames learnt and of consecutive voice and non-voice frames; they drive the
        /// state changes.
        /// </summary>
        private int _buffersLearnt = 0;
        private int _buffersOpen = 0;
        private int _buffersClose = 0;

        private VadState _vadState = VadState.Learning;

        private enum VadState
        {
            Open,
            Close,
            Learning
        }

        /// <summary>
        /// Alpha is not range-checked; an output level of exactly 0 dB is accepted.
        /// </summary>
        public AgcFilter(double alpha, double outputVolumeDb)
        {
            _vadAlpha = alpha;
            if (outputVolumeDb > 0)
            {
                throw new ArgumentException("outputVolumeDb must be negative");
            }
            _outputVolumeDb = outputVolumeDb;
        }

        public override Type RequiredInputFormatType
        {
            get { return typeof (PcmSoundFormat); }
        }

        public override Formats.ISoundFormat OutputFormat
        {
            get { return InputFormat; }
        }

        protected override void RewriteData(BinaryReader input, BinaryWriter output)
        {
            PcmSoundFormat format = (PcmSoundFormat) InputFormat;
            if(format.BitsPerSample==16)
            {
                BufferizeInt16(input, output);
            }
            else
            {
                throw new ArgumentException("Unsupported bits per sample: " + format.BitsPerSample + ".");
            }
        }

        private void BufferizeInt16(BinaryReader input, BinaryWriter output)
        {
            // The sample count comes from the whole stream length, so frames start from the
            // current position, which is expected to be the stream start. For example, 1000
            // samples give frames of 240, 240, 240, 240 and 40.
            long length = input.BaseStream.Length / 2;
            if (length == 0)
            {
                return;
            }
            long remaining = length;
            while(remaining>0)
            {
                long size = remaining > VadBufferSize ? VadBufferSize : remaining;
                HandleBuffer(input, output, size);
                remaining -= size;
            }
        }

        private void HandleBuffer(BinaryReader input, BinaryWriter output, long size)
        {
            int i = 0;
            // Detection runs first and leaves the position unchanged, so the same samples are read
            // again below. The frame that opens the gate is already amplified.
            VoiceActivityDetector(input, size);
            // While the gate is learning or closed, samples pass through unchanged.
            if (_vadState != VadState.Open)
            {
                while(i++<size)
                {
                    output.Write(input.ReadInt16());
                }
                return;
            }
            // Do the signal processing
            double voiceAmplitude = Math.Pow(10, _outputVolumeDb/20);
            // Gain maps the running voice level onto the target level, for example 0.708 / 0.01
            // gives about 71.
            double k = voiceAmplitude/_voiceLTE;
            // Leave some headroom
            double threshold = Int16.MaxValue*0.9d/k;
            // Samples whose amplified value would pass 90% of full scale are clipped instead of
            // scaled, so the cast cannot overflow.
            while(i++<size)
            {
                double value = input.ReadInt16();
                if(Math.Abs(value)>threshold)
                {
                    // 32767 * 0.9 is 29490.3, which the cast truncates to ±29490.
                    output.Write((Int16)(Int16.MaxValue*0.9*Math.Sign(value)));
                }
                else
                {
                    output.Write((Int16)(value * k));
                }
            }
        }


        private void VoiceActivityDetector(BinaryReader input, long size)
        {
            int zcr = CalcZCR(input, size);
            double lte = CalcLTE(input, size);
            switch(_vadState)
            {
                case VadState.Learning:
                    // Integer division truncates each ZCR share. For example, five frames with a
                    // ZCR of 7 each add 1 per frame, giving 5 instead of 7.
                    _silenceZCR += zcr / VadBuffersToLearn;
                    _silenceLTE += lte / VadBuffersToLearn;
                    if(++_buffersLearnt==VadBuffersToLearn)
                    {
                        _vadState = VadState.Close;
                        Console.WriteLine("Finished learning, silence thresholds are [ZCR,LTE] = [" + _silenceZCR + "," + _silenceLTE + "]");
                    }
                    break;
                case VadState.Close:
                    if(IsVoice(zcr,lte))
                    {
                        Console.WriteLine("IsVoice = true");
                        if(++_buffersOpen==VadBuffersToOpen)
                        {
                            _vadState = VadState.Open;
                            _buffersOpen = 0;
                            // IsVoice required lte above five times the silence level, so this
                            // first voice level is positive and k stays finite.
                            if (_voiceLTE == 0)
                            {
                                // No voice level yet: the frame that opens the gate gives the first.
                                _voiceLTE = lte;
                                _voiceZCR = zcr;
                            }
                            Console.WriteLine("State = OPEN");
                        }
                    }
                    else
                    {
                        // Only non-voice frames refine the silence level while the gate is closed.
                        UpdateLevels(zcr, lte);
                        _buffersOpen = 0;
                    }
                    break;
                case VadState.Open:
                    if(!IsVoice(zcr,lte))
                    {
                        Console.WriteLine("IsVoice = false");
                        // Five consecutive non-voice frames close the gate; any voice frame resets
                        // the count.
                        if(++_buffersClose==VadBuffersToClose)
                        {
                            _vadState = VadState.Close;
                            _buffersClose = 0;
                            Console.WriteLine("State = CLOSE");
                        }
                    }
                    else
                    {
                        UpdateLevels(zcr, lte);
                        _buffersClose = 0;
                    }
                    break;
            }
            Console.WriteLine("State: " + _vadState + "[ZCR,LTE] = [" + zcr + "," + lte + "]");
        }

        /// <summary>
        /// The state chosen here is the one current after the caller's checks, so silence levels
        /// adapt only while closed and voice levels only while open.
        /// </summary>
        private void UpdateLevels(int zcr, double lte)
        {

            switch (_vadState)
            {
                case VadState.Close:
                    _silenceLTE = _silenceLTE * (1 - _vadAlpha) + lte * _vadAlpha;
                    _silenceZCR = (int)(_silenceZCR * (1 - _vadAlpha) + zcr * _vadAlpha);
                    break;
                case VadState.Open:
                    _voiceLTE = _voiceLTE * (1 - _vadAlpha) + lte * _vadAlpha;
                    _voiceZCR = (int)(_voiceZCR * (1 - _vadAlpha) + zcr * _vadAlpha);
                    break;
            }
        }

        private bool IsVoice(int zcr, double lte)
        {
            // The voice level stays zero until the gate first opens. Until then a frame counts as
            // voice only when both measurements exceed five times the silence level.
            if(_voiceZCR==0 && _voiceLTE==0)
            {
                // No reliable data, return true by thresholds
                return (zcr > _silenceZCR*5) && (lte > _silenceLTE*5);
            }
            // After the first opening, the threshold is the midpoint between the silence and voice
            // levels. For example, a silence LTE of 0.01 and a voice LTE of 0.2 give 0.105; the
            // ZCR midpoint uses integer division.
            return (zcr > (_silenceZCR + _voiceZCR)/2) && (lte > (_silenceLTE + _voiceLTE) / 2);
        }

        /// <summary>
        /// Calcs zero crossings.
        /// Puts stream position to the initial value.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static int CalcZCR(BinaryReader input, long size)
        {
            long initialPosition = input.BaseStream.Position;
            int crossings = 0;
            // Starting at +1 makes a leading zero or negative sample count as a crossing. Zero
            // samples have sign 0, so moving into or out of them also counts.
            int lastSign = 1;
            for(int i=0; i<size;i++)
            {
                int sign = Math.Sign(input.ReadInt16());
                if (sign != lastSign)
                {
                    crossings++;
                    lastSign = sign;
                }
            }
            // Rewinding lets CalcLTE and HandleBuffer read the same frame again.
            input.BaseStream.Seek(initialPosition, SeekOrigin.Begin);
            return crossings;
        }

        /// <summary>
        /// Calcs root-mean-square level over frame
        /// Puts stream position to the initial value.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static double CalcLTE(BinaryReader input, long size)
        {
            long initialPosition = input.BaseStream.Position;
            long i = 0;
            double sum = 0;
            while(i++<size)
            {
                // Size is at least 1 here, because BufferizeInt16 never passes an empty frame, so
                // the later division is defined.
                sum += Math.Pow(input.ReadInt16(), 2);
            }
            // For a steady amplitude of 3277, the RMS is 3277, and 3277 / 32767 gives about 0.1.
            input.BaseStream.Seek(initialPosition, SeekOrigin.Begin);
            // Root-mean-square level of the frame against full scale.
            return Math.Sqrt(sum / size) / Int16.MaxValue;
        }
    }
}
