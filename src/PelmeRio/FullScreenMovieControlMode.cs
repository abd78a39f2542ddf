/*
 * Four full-screen movie control modes; Full, with value zero, is the default.
 */
namespace PelmeRio
{
    public enum FullScreenMovieControlMode
    {
        Full,
        Minimal,
        CancelOnInput,
        Hidden
    }
}
