/*
 * Wraps the shared cross-platform media manager in static helpers that play audio from a URL, a
 * local file or an embedded resource. The first access to the MediaManager property attaches two
 * handlers, once only. One reports failed items to App Center; the other plays the single queued
 * URL, if there is one, when an item finishes. When caching is on, a URL can be served from the
 * file cache instead of the network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using MediaManager;
using MediaManager.Media;
using MediaManager.Playback;
using Microsoft.AppCenter.Crashes;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers.Net;
using EvleVik.MonkeyCache.FileStore;

namespace EvleVik.Helpers
{
    public static class AudioPlayer
    {
        private static bool _initialize;

        /// <summary>
        /// Single-slot queue filled by AddUrlToQueue and emptied by the finish handler; a later
        /// call replaces an earlier URL, and Stop clears it.
        /// </summary>
        private static string _nextUrlToPlay;

        private static void Initialize()
        {
            if (_initialize)
            {
                return;
            }

            _initialize = true;

            MediaManager.MediaItemFailed += (_, args) =>
            {
                var exception = args.Exeption;
                var dictionary = new Dictionary<string, string> { { "Message", args.Message } };
                Crashes.TrackError(exception, dictionary);
            };

            MediaManager.MediaItemFinished += (_, args) =>
            {
                if (string.IsNullOrEmpty(_nextUrlToPlay))
                {
                    return;
                }

                // The slot is cleared before playing, so the queued URL plays only once.
                var nextUrlToPlay = _nextUrlToPlay;
                _nextUrlToPlay = null;
                TryPlayFromUrl(nextUrlToPlay);
            };
        }

        private static IMediaManager MediaManager
        {
            get
            {
                Initialize();
                return CrossMediaManager.Current;
            }
        }


        #region Methods

        public static bool IsPlaying()
        {
            return MediaManager.IsPlaying();
        }

        /// <summary>
        /// Fire-and-forget entry point: any exception from PlayFromUrl, including the no-internet
        /// case, is tracked with the URL attached rather than rethrown.
        /// </summary>
        public static async void TryPlayFromUrl(string url)
        {
            try
            {
                await PlayFromUrl(url);
            }
            catch (Exception e)
            {
                var dic = new Dictionary<string, string> { { "Url", url } };
                Crashes.TrackError(e, dic);
            }
        }
        
        public static async Task PlayFromUrl(string? url)
        {
            // The cached copy is used when caching is on, the cache entry has not expired and its
            // file is still on disk; otherwise playback falls through to the network.
            if (Settings.Instance.UseBarrel && !Barrel.Current.IsExpired(url))
            {
                var fileInfo = new FileInfo(Barrel.Current.DownloadedFilePath(url));
                if (fileInfo.Exists)
                {
                    await PlayFromFile(fileInfo);
                    return;
                }
            }

            // With no connectivity an empty URL still goes to the player, while a non-empty one
            // fails fast with NoInternetAccessException.
            if (!HttpService.HasInternetAccess && !string.IsNullOrEmpty(url))
            {
                throw new NoInternetAccessException();
            }

            await MediaManager.Play(url);
        }

        

        public static void AddUrlToQueue(string url)
        {
            _nextUrlToPlay = url;
        }

        public static async Task PlayFromFile(FileInfo? file)
        {
            await MediaManager.Play(file);
        }

        /// <summary>
        /// For example, "alert.mp3" becomes "EvleVik.Resources.Sounds.alert.mp3".
        /// </summary>
        private static string ResourceFullName(string resourceName)
        {
            return $"EvleVik.Resources.Sounds.{resourceName}";
        }

        public static async void PlayFromAssembly(string resourceName)
        {
            try
            {
                await MediaManager.PlayFromAssembly(ResourceFullName(resourceName));
            }
            catch
            {
                // ignored
            }
        }

        public static async void Stop()
        {
            _nextUrlToPlay = null;
            try
            {
                await MediaManager.Stop();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns the embedded sound stream from the assembly that holds App, or null when no
        /// resource has that name; the caller disposes it.
        /// </summary>
        public static Stream AudioStream(string resourceName)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(ResourceFullName(resourceName));
        }

        #endregion
    }
}
