/*
 * Handler signature taking the sender and thumbnail controller event arguments.
 */
namespace MomentumViewer
{
    public delegate void ThumbnailControllerEventHandler(object sender, ThumbnailControllerEventArgs e);
}
