/*
 * Handler signature taking the sender and thumbnail image event arguments.
 */
namespace MomentumViewer
{
    public delegate void ThumbnailImageEventHandler(object sender, ThumbnailImageEventArgs e);
}
