#:project ../src/Evretia.Sound.csproj

// Filters a raw 16-bit PCM file, playing the sound device's part: reads the file named by
// the first argument through DC removal and automatic gain control into the file named by
// the second.
using System.IO;
using Evretia.Sound.Filters;
using Evretia.Sound.Formats;

using (FileStream output = File.Create(args[1]))
{
    SoundFilterPipeline pipeline = new SoundFilterPipeline(new PcmSoundFormat(16), output);
    pipeline.Filters.Add(new DcRemovalFilter());
    pipeline.Filters.Add(new AgcFilter(0.05, -3));
    pipeline.Start();
    using (FileStream input = File.OpenRead(args[0]))
    {
        input.CopyTo(pipeline.Input);
    }
    pipeline.Stop();
}
