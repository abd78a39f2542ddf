/*
 * Four full-screen movie scaling modes; None, with value zero, is the default.
 */
namespace PelmeRio
{
    public enum FullScreenMovieScalingMode
    {
        None,
        AspectFit,
        AspectFill,
        Fill
    }
}
