// Stand-in for XNA's Video and VideoPlayer (Microsoft.Xna.Framework.Media): MonoGame DesktopGL
// throws "not implemented on this platform" for both, and no package decodes video here. A Video
// is read from a placeholder .xnb (width, height and duration in milliseconds) by VideoReader
// below; VideoPlayer plays it by the clock and gives blank white frames of its size.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal GraphicsDevice GraphicsDevice;

        public TimeSpan Duration { get; internal set; }

        public int Width { get; internal set; }

        public int Height { get; internal set; }
    }

    /// <summary>
    /// Named in the placeholder .xnb files as "Microsoft.Xna.Framework.Media.VideoReader,
    /// OperationLanvaVik".
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.GraphicsDevice = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider
                .GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            return video;
        }
    }

    public sealed class VideoPlayer : IDisposable
    {
        Video video;
        DateTime started;
        bool playing;
        Texture2D frame;

        public bool IsLooped { get; set; }

        /// <summary>
        /// Playing from Play until the video's Duration has passed, then Stopped; a looped video
        /// starts over and keeps playing.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (playing && !IsLooped && DateTime.UtcNow - started >= video.Duration)
                {
                    playing = false;
                }
                return playing ? MediaState.Playing : MediaState.Stopped;
            }
        }

        public void Play(Video video)
        {
            this.video = video;
            started = DateTime.UtcNow;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public Texture2D GetTexture()
        {
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Color[] white = new Color[video.Width * video.Height];
                Array.Fill(white, Color.White);
                frame.SetData(white);
            }
            return frame;
        }

        public void Dispose()
        {
            Stop();
            if (frame != null)
            {
                frame.Dispose();
                frame = null;
            }
        }
    }
}
