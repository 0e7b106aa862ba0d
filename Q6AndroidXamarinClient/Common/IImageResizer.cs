/*
 * Shared contract for shrinking image bytes; Android's ImageResizer implements it.
 */
namespace Q6AndroidXamarinClient.Common
{
    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
