// Stand-in for Plugin.MediaManager: there is no speaker, so playing loads the audio (URL, file or embedded
// resource), prints "playing <source>" on the host log, stays playing for the audio's length (read from
// its WAV or MP3 header) and then finishes. A source that can't be loaded raises MediaItemFailed.
// Events are posted to the SynchronizationContext of the Play call, when there is one.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Media;
using MediaManager.Playback;
using Stubs;

namespace MediaManager.Media
{
    public interface IMediaItem
    {
        string MediaUri { get; }
        TimeSpan Duration { get; }
    }

    public class MediaItem : IMediaItem
    {
        public MediaItem(string mediaUri) => MediaUri = mediaUri;
        public string MediaUri { get; }
        public TimeSpan Duration { get; internal set; }
    }
}

namespace MediaManager.Playback
{
    public enum MediaPlayerState { Stopped, Loading, Buffering, Playing, Paused, Failed }

    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(IMediaItem mediaItem) => MediaItem = mediaItem;
        public IMediaItem MediaItem { get; }
    }

    public class MediaItemFailedEventArgs : MediaItemEventArgs
    {
        public MediaItemFailedEventArgs(IMediaItem mediaItem, Exception exception, string message) : base(mediaItem)
        {
            Exeption = exception;
            Message = message;
        }

        public Exception Exeption { get; }
        public string Message { get; }
    }
}

namespace MediaManager
{
    public interface IMediaManager
    {
        MediaPlayerState State { get; }
        event EventHandler<MediaItemFailedEventArgs> MediaItemFailed;
        event EventHandler<MediaItemEventArgs> MediaItemFinished;
        bool IsPlaying();
        Task<IMediaItem> Play(string uri);
        Task<IMediaItem> Play(FileInfo file);
        Task<IMediaItem> PlayFromAssembly(string resourceName, Assembly assembly = null);
        Task Stop();
    }

    public static class CrossMediaManager
    {
        static readonly Lazy<IMediaManager> _current = new Lazy<IMediaManager>(() => new SimulatedMediaManager());
        public static IMediaManager Current => _current.Value;
    }

    class SimulatedMediaManager : IMediaManager
    {
        static readonly HttpClient Http = new HttpClient();
        CancellationTokenSource _playing;

        public MediaPlayerState State { get; private set; }
        public event EventHandler<MediaItemFailedEventArgs> MediaItemFailed;
        public event EventHandler<MediaItemEventArgs> MediaItemFinished;

        public bool IsPlaying() => State == MediaPlayerState.Playing;

        /// <summary>
        /// The whole response is downloaded before State becomes Playing, and Buffering is never
        /// reported; the real player streams the URL while it plays.
        /// </summary>
        public Task<IMediaItem> Play(string uri) =>
            Start(uri, uri, async ct => await (await Http.GetAsync(uri, ct)).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync());

        public Task<IMediaItem> Play(FileInfo file) =>
            Start(file?.FullName, file?.FullName, _ => Task.FromResult(File.ReadAllBytes(file.FullName)));

        public Task<IMediaItem> PlayFromAssembly(string resourceName, Assembly assembly = null) => Start(resourceName, resourceName, _ =>
        {
            var owner = assembly ?? AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
            using (var stream = owner?.GetManifestResourceStream(resourceName))
            {
                if (stream == null) throw new FileNotFoundException("No embedded resource " + resourceName);
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return Task.FromResult(memory.ToArray());
            }
        });

        public Task Stop()
        {
            Interlocked.Exchange(ref _playing, null)?.Cancel();
            State = MediaPlayerState.Stopped;
            return Task.CompletedTask;
        }

        async Task<IMediaItem> Start(string source, string uri, Func<CancellationToken, Task<byte[]>> load)
        {
            await Stop();
            var item = new MediaItem(uri);
            var context = SynchronizationContext.Current;
            var playing = new CancellationTokenSource();
            _playing = playing;
            State = MediaPlayerState.Loading;
            byte[] data;
            try
            {
                if (string.IsNullOrEmpty(source)) throw new ArgumentException("No media to play");
                data = await load(playing.Token);
            }
            catch (Exception e)
            {
                if (playing.IsCancellationRequested) return item;
                State = MediaPlayerState.Failed;
                Raise(context, () => MediaItemFailed?.Invoke(this, new MediaItemFailedEventArgs(item, e, e.Message)));
                return item;
            }
            if (playing.IsCancellationRequested) return item;
            item.Duration = AudioLength(data);
            State = MediaPlayerState.Playing;
            DeviceFile.Log("playing " + source);
            _ = Task.Delay(item.Duration, playing.Token).ContinueWith(t =>
            {
                if (t.IsCanceled || Interlocked.CompareExchange(ref _playing, null, playing) != playing) return;
                State = MediaPlayerState.Stopped;
                Raise(context, () => MediaItemFinished?.Invoke(this, new MediaItemEventArgs(item)));
            }, TaskScheduler.Default);
            return item;
        }

        static void Raise(SynchronizationContext context, Action action)
        {
            if (context != null) context.Post(_ => action(), null);
            else action();
        }

        static readonly int[] Mpeg1Layer3 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Mpeg2Layer3 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        /// <summary>The length of WAV (byte rate) or MP3 (first frame's bit rate) audio; one second when unknown.</summary>
        static TimeSpan AudioLength(byte[] d)
        {
            string Tag(int at) => d.Length >= at + 4 ? System.Text.Encoding.ASCII.GetString(d, at, 4) : "";
            if (Tag(0) == "RIFF" && Tag(8) == "WAVE")
            {
                int byteRate = 0;
                for (var at = 12; at + 8 <= d.Length;)
                {
                    var size = BitConverter.ToInt32(d, at + 4);
                    if (Tag(at) == "fmt " && at + 16 <= d.Length) byteRate = BitConverter.ToInt32(d, at + 16);
                    if (Tag(at) == "data" && byteRate > 0) return TimeSpan.FromSeconds(Math.Min(size, d.Length - at - 8) / (double)byteRate);
                    at += 8 + size + (size & 1);
                }
            }
            var start = Tag(0).StartsWith("ID3") && d.Length > 10 ? 10 + (d[6] << 21 | d[7] << 14 | d[8] << 7 | d[9]) : 0;
            for (var i = start; i + 3 < d.Length; i++)
            {
                if (d[i] != 0xFF || (d[i + 1] & 0xE0) != 0xE0 || (d[i + 1] & 0x06) != 0x02) continue; // frame sync, Layer III
                var table = (d[i + 1] & 0x18) == 0x18 ? Mpeg1Layer3 : Mpeg2Layer3;
                var index = d[i + 2] >> 4;
                if (index == 0 || index == 15) continue;
                return TimeSpan.FromSeconds((d.Length - i) * 8.0 / (table[index] * 1000));
            }
            return TimeSpan.FromSeconds(1);
        }
    }
}
