// Stand-in for the screen-capture device the screen recording service records calls with (a screen recorder that
// writes the chosen screens into a video file), which can't be had here: there are no screens on this machine. It
// writes a recording file of its own plain format for as long as it is asked to record, from Start to Stop: a
// header naming the screens and the start, one frame line for each tenth of a second that passes, and at the end
// the stop and the length recorded. The file stays open for writing until Stop, as a recorder's video file does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Stubs.ScreenCapture
{
    public sealed class ScreenRecorder
    {
        /// <summary>
        /// The device name of the primary screen, as Windows names its first display.
        /// </summary>
        public const string PrimaryScreen = @"\\.\DISPLAY1";

        private static readonly TimeSpan _frameInterval = TimeSpan.FromMilliseconds(100);

        private readonly object _sync = new object();
        private readonly IReadOnlyList<string> _screens;
        private StreamWriter _writer;
        private Timer _timer;
        private DateTimeOffset _started;
        private long _frames;

        /// <summary>
        /// A recorder of the screens of these device names; of the primary screen when none is given.
        /// </summary>
        public ScreenRecorder(IEnumerable<string> screens)
        {
            var names = (screens ?? Enumerable.Empty<string>()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            _screens = names.Count > 0 ? names : new List<string> { PrimaryScreen };
        }

        /// <summary>
        /// Starts recording into <paramref name="filePath"/>, which is made anew.
        /// </summary>
        public void Start(string filePath)
        {
            lock (_sync)
            {
                if (_writer != null)
                {
                    throw new InvalidOperationException("The recorder is already recording.");
                }

                var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                _writer = new StreamWriter(stream);
                _started = DateTimeOffset.UtcNow;
                _frames = 0;
                _writer.WriteLine("screen recording");
                _writer.WriteLine("screens: " + string.Join(";", _screens));
                _writer.WriteLine("started: " + _started.ToString("O", CultureInfo.InvariantCulture));
                WriteFrame();
                _timer = new Timer(_ => OnFrame(), null, _frameInterval, _frameInterval);
            }
        }

        /// <summary>
        /// Ends the recording: the file is complete and closed. Returns the length recorded.
        /// </summary>
        public TimeSpan Stop()
        {
            lock (_sync)
            {
                if (_writer == null)
                {
                    throw new InvalidOperationException("The recorder is not recording.");
                }

                _timer.Dispose();
                _timer = null;
                var length = DateTimeOffset.UtcNow - _started;
                WriteFrame();
                _writer.WriteLine("stopped: " + DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));
                _writer.WriteLine("length: " + length.TotalMilliseconds.ToString("0", CultureInfo.InvariantCulture) + " ms");
                _writer.Dispose();
                _writer = null;
                return length;
            }
        }

        private void OnFrame()
        {
            lock (_sync)
            {
                if (_writer != null)
                {
                    WriteFrame();
                }
            }
        }

        private void WriteFrame()
        {
            var at = DateTimeOffset.UtcNow - _started;
            _writer.WriteLine($"frame {_frames++} at {at.TotalMilliseconds.ToString("0", CultureInfo.InvariantCulture)} ms");
            _writer.Flush();
        }
    }
}
