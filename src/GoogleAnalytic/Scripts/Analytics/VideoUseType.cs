/*
 * Tells whether video is not used, streamed or downloaded.
 */
namespace Sydenor.Backend.Analytics {
    public enum VideoUseType {
        none,
        stream,
        download,
    }
}
