// Stand-in for Xabe.FFmpeg, whose licence rules it out here: only the members FileManager calls.
// It runs the machine's ffmpeg with the parameters given, then the output path, and throws when
// ffmpeg fails.
using System.Diagnostics;

namespace Xabe.FFmpeg
{
    public static class FFmpeg
    {
        public static class Conversions
        {
            public static IConversion New() => new Conversion();
        }
    }

    public interface IConversion
    {
        IConversion AddParameter(string parameter);
        IConversion SetOutput(string outputPath);
        Task<int> Start();
    }

    internal class Conversion : IConversion
    {
        private readonly List<string> _parameters = [];
        private string _output;

        public IConversion AddParameter(string parameter)
        {
            _parameters.Add(parameter);
            return this;
        }

        public IConversion SetOutput(string outputPath)
        {
            _output = outputPath;
            return this;
        }

        /// <summary>
        /// Returns ffmpeg's exit code, which is 0: any other ends in an exception with ffmpeg's message.
        /// </summary>
        public async Task<int> Start()
        {
            var startInfo = new ProcessStartInfo("ffmpeg", $"-y -loglevel error {string.Join(" ", _parameters)} \"{_output}\"")
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using var process = Process.Start(startInfo)!;
            var errors = process.StandardError.ReadToEndAsync();
            await process.StandardOutput.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
                throw new InvalidOperationException($"ffmpeg failed ({process.ExitCode}): {await errors}");
            return process.ExitCode;
        }
    }
}
